// Stand-in for the Unity engine: Input (no device: the keys and the mouse are what Host.PressKeys, Host.HoldKeys and
// Host.ReleaseKeys (a key goes up in the frame after its last frame down), Host.DragMouse / ClickMouse / ScrollMouse set; "Mouse X"/"Mouse Y" are the frame's pointer move in pixels times 0.1).
namespace UnityEngine
{
    public class Input
    {
        internal static readonly System.Collections.Generic.HashSet<KeyCode> s_pressed = new System.Collections.Generic.HashSet<KeyCode>();
        internal static readonly System.Collections.Generic.HashSet<KeyCode> s_held = new System.Collections.Generic.HashSet<KeyCode>();
        internal static readonly System.Collections.Generic.HashSet<KeyCode> s_released = new System.Collections.Generic.HashSet<KeyCode>();
        internal static readonly bool[] s_button = new bool[3], s_buttonDown = new bool[3], s_buttonUp = new bool[3];
        internal static Vector3 s_mousePosition;
        internal static Vector2 s_mouseDelta;
        internal static float s_scroll;
        public static bool GetKey(KeyCode key) => s_pressed.Contains(key) || s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_released.Contains(key);
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? s_mouseDelta.x * 0.1f : axisName == "Mouse Y" ? s_mouseDelta.y * 0.1f : axisName == "Mouse ScrollWheel" ? s_scroll : 0f;
        public static bool GetButton(string buttonName) => buttonName == "Mouse ScrollWheel" && s_scroll != 0f;
        public static bool GetMouseButton(int button) => s_button[button];
        public static bool GetMouseButtonDown(int button) => s_buttonDown[button];
        public static bool GetMouseButtonUp(int button) => s_buttonUp[button];
        public static string inputString => "";
        public static Vector3 mousePosition => s_mousePosition;

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) { s_buttonDown[i] = false; s_buttonUp[i] = false; }
            s_released.Clear();
            s_mouseDelta = Vector2.zero;
            s_scroll = 0f;
        }

        internal static void ResetState()
        {
            s_pressed.Clear(); s_held.Clear(); EndFrame();
            for (int i = 0; i < 3; i++) s_button[i] = false;
            s_mousePosition = Vector3.zero;
        }
    }
}
