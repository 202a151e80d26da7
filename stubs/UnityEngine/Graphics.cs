// Stand-in for the Unity engine: Graphics (Blit copies pixels; no GPU) and GL (immediate drawing, a no-op).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);

        // The material's shader is not run: the source is copied (nearest pixel) into the target.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
            Color[] src = source != null ? source.pixelData : null;
            if (dest == null || src == null) return;
            Color[] dst = dest.pixelData;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dst[y * dest.width + x] = src[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }

        public static void Blit(Texture source, Material mat) => RenderTexture.active = null;

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class GL
    {
        public const int LINES = 1;

        public static bool sRGBWrite { get; set; }

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(UnityEngine.Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void IssuePluginEvent(System.IntPtr callback, int eventID) { }   // calls nothing: no render thread
    }
}
