// Stand-in for the Unity engine: SystemInfo (no real graphics device; image effects and render textures of any format are
// supported: the stand-in blits and reads them back). graphicsDeviceType says OpenGLCore so that RoveAPI accepts the
// device and calls its native library (the stand-in libRoveD3D11.so, stubs/Rove/native); nothing else in the code
// changes behaviour on it (GraphicsManager only treats Direct3D11/12 apart, as it did Null).
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.OpenGLCore;
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => true;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
