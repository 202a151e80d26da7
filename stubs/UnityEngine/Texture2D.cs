// Stand-in for the Unity engine: Texture2D with real pixels; PNG/JPG through StbImageSharp, PNG out through StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        private Color[] _pixels;
        private bool _mipChain;
        private bool _readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            _mipChain = mipChain;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }
        public override bool isReadable => _readable;
        public override int mipmapCount => _mipChain ? (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) + 1 : 1;
        internal override Color[] pixelData => _pixels;

        private void Allocate(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color[w * h];
            var blank = Store(new Color(0f, 0f, 0f, 0f));
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = blank;
        }

        private bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1
            && format != TextureFormat.R16 && format != TextureFormat.RHalf && format != TextureFormat.RGHalf
            && format != TextureFormat.RFloat && format != TextureFormat.RGFloat;

        // What the texture's format keeps of a colour: 8-bit channels, half floats, or full floats.
        private Color Store(Color c)
        {
            switch (format)
            {
                case TextureFormat.RGBAFloat: case TextureFormat.RFloat: case TextureFormat.RGFloat:
                    break;
                case TextureFormat.RGBAHalf: case TextureFormat.RHalf: case TextureFormat.RGHalf:
                    c = new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a);
                    break;
                default:
                    c = new Color(Byte(c.r) / 255f, Byte(c.g) / 255f, Byte(c.b) / 255f, Byte(c.a) / 255f);
                    break;
            }
            if (!HasAlpha) c.a = 1f;
            return c;
        }

        private static byte Byte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);

        private int Wrap(int v, int size) =>
            wrapMode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Math.Clamp(v, 0, size - 1);

        public Color GetPixel(int x, int y) => _pixels[Wrap(y, height) * width + Wrap(x, width)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            _pixels[y * width + x] = Store(color);
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < _pixels.Length) throw new ArgumentException("SetPixels: array size must be at least width*height");
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Store(colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < _pixels.Length) throw new ArgumentException("SetPixels32: array size must be at least width*height");
            for (int i = 0; i < _pixels.Length; i++)
                _pixels[i] = Store(new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f));
        }

        /// <summary>
        /// Apply does nothing here, because the pixels live only in memory; Unity uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// Here makeNoLongerReadable only clears isReadable and updateMipmaps is ignored, so
        /// GetPixel and GetPixels still return the pixels afterwards; Unity frees the memory copy
        /// and throws on such reads.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) _readable = false; }

        /// <summary>
        /// Only the format changes here and highQuality is ignored, so the stored pixels keep their
        /// values; Unity encodes them into a lossy block-compressed format.
        /// </summary>
        public void Compress(bool highQuality)
        {
            if (format == TextureFormat.RGB24) format = TextureFormat.DXT1;
            else if (format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32) format = TextureFormat.DXT5;
        }

        // As in Unity, the contents are undefined (here: blank) after a resize.
        public bool Resize(int width, int height) { Allocate(width, height); return true; }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            _mipChain = hasMipMap;
            Allocate(width, height);
            return true;
        }

        // Copies from RenderTexture.active (rows counted from the bottom); with no active target the screen holds
        // the main camera's clear colour.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            if (rt == null)
            {
                rt = new RenderTexture(Screen.width, Screen.height, 0);
                rt.Fill(Camera.screenColor);
            }
            Color[] src = rt.pixelData;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= rt.width || y >= rt.height || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    _pixels[dy * width + dx] = Store(src[y * rt.width + x]);
                }
        }

        // PNG gives ARGB32 and JPG RGB24, as Unity does (DXT textures stay compressed).
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            if (format == TextureFormat.DXT1 || format == TextureFormat.DXT5) format = png ? TextureFormat.DXT5 : TextureFormat.DXT1;
            else format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = Store(new Color(img.Data[s] / 255f, img.Data[s + 1] / 255f, img.Data[s + 2] / 255f, img.Data[s + 3] / 255f));
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            int comp = HasAlpha ? 4 : 3;
            var bytes = new byte[width * height * comp];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = _pixels[(height - 1 - y) * width + x];
                    int d = (y * width + x) * comp;
                    bytes[d] = Byte(c.r); bytes[d + 1] = Byte(c.g); bytes[d + 2] = Byte(c.b);
                    if (comp == 4) bytes[d + 3] = Byte(c.a);
                }
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(bytes, width, height,
                comp == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
            return ms.ToArray();
        }
    }
}
