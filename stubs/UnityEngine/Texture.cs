// Stand-in for the Unity engine: Texture (size and sampling state), Cubemap, TextureFormat, TextureWrapMode, FilterMode.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public partial class Texture : Object
    {
        protected Texture() { }

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => false;
        public virtual int mipmapCount => 1;

        public System.IntPtr GetNativeTexturePtr() => System.IntPtr.Zero;

        // The pixels (row 0 at the bottom) that ReadPixels and Graphics.Blit copy from, if this texture has any.
        internal virtual Color[] pixelData => null;
    }

    public partial class Cubemap : Texture { }
}
