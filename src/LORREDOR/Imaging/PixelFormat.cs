/*
 * Two pixel formats whose values equal Unity's matching TextureFormat members, allowing direct
 * casts.
 */
namespace LORREDOR.Imaging 
{
    public enum PixelFormat 
    {
        RGB24 = UnityEngine.TextureFormat.RGB24,
        RGBA32 = UnityEngine.TextureFormat.RGBA32,
    }
}
