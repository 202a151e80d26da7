// Stand-in for the Unity engine: Screen (a 1920x1080 screen unless SetResolution changes it).
namespace UnityEngine
{
    public class Screen
    {
        static int s_width = 1920, s_height = 1080;
        public static int width => s_width;
        public static int height => s_height;
        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; }
    }
}
