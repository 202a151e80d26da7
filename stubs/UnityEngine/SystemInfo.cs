// Stand-in for the Unity engine: SystemInfo (a machine without a graphics device, as Unity's -nographics mode reports;
// image effects and render textures of any format are supported: the stand-in blits and reads them back).
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => (GraphicsDeviceType)4;   // GraphicsDeviceType.Null in Unity
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => true;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
