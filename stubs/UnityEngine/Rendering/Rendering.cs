// Stand-in for the Unity engine: the UnityEngine.Rendering enums (BlendMode, GraphicsDeviceType, IndexFormat, RenderQueue, ShadowCastingMode).
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6,
        DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10,
    }

    /// <summary>
    /// Only some of Unity's device types are declared here, each with Unity's value; Unity's other
    /// values have no name.
    /// </summary>
    public enum GraphicsDeviceType
    {
        OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17,
        Direct3D12 = 18, Vulkan = 21,
    }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
