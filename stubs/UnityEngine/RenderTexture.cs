// Stand-in for the Unity engine: RenderTexture (a pixel buffer cleared by Camera.Render, filled by Graphics.Blit) and its enums.
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RFloat = 14, DefaultHDR = 9 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public partial class RenderTexture : Texture
    {
        private Color[] _pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        /// <summary>
        /// Depth, format and readWrite are dropped here; Unity keeps them as the texture's depth,
        /// format and sRGB settings.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public bool enableRandomWrite { get; set; }

        // Allocated on first use, and again if the size was changed.
        internal override Color[] pixelData
        {
            get
            {
                if (_pixels == null || _pixels.Length != width * height) _pixels = new Color[width * height];
                return _pixels;
            }
        }

        internal void Fill(Color c)
        {
            var p = pixelData;
            for (int i = 0; i < p.Length; i++) p[i] = c;
        }

        public void Release() => _pixels = null;

        /// <summary>
        /// Each call makes a new texture; Unity's GetTemporary may hand back a pooled one released
        /// earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depthBuffer, format, readWrite);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }
}
