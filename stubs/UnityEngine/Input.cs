// Stand-in for the Unity engine: Input (no device: nothing is ever pressed, axes are 0).
namespace UnityEngine
{
    public class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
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
