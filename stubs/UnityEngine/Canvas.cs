// Stand-in for the Unity engine: Canvas and RenderMode (stored settings; no layout or drawing).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public partial class Canvas : Behaviour
    {
        public Canvas() { }

        public RenderMode renderMode { get; set; }
        public bool pixelPerfect { get; set; }
        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases() { }
    }
}
