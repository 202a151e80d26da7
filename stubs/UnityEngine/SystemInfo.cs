// Stand-in for the Unity engine: SystemInfo (a machine without a graphics device, as Unity's -nographics mode reports).
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => (GraphicsDeviceType)4;   // GraphicsDeviceType.Null in Unity
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => false;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => false;
    }
}
