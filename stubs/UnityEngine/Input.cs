// Stand-in for the Unity engine: Input (no device: nothing is pressed but the keys Host.PressKeys holds for one frame; axes are 0).
namespace UnityEngine
{
    public class Input
    {
        internal static readonly System.Collections.Generic.HashSet<KeyCode> s_pressed = new System.Collections.Generic.HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => s_pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static float GetAxis(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static string inputString => "";
        public static Vector3 mousePosition => Vector3.zero;
    }
}
