// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIContent, GUISkin, GUIStyle, GUIUtility, Event...), drawing nothing.
// Host calls OnGUI once a frame (after LateUpdate). Buttons and text fields get control ids in drawing order (1, 2, ...);
// Host.ClickGUI(text) makes the next frame's button (or toggle) of that text answer a click; Host.TypeGUI(text, name)
// types into the text field of that control name (GUI.SetNextControlName), else the focused one, else the first drawn,
// which then holds the keyboard focus (GUIUtility.keyboardControl, GUI.GetNameOfFocusedControl); a click (Host.ClickMouse)
// inside a text field's rect focuses it, named or not.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public EventType type { get; set; } = EventType.Repaint;
        public static Event current { get; set; } = new Event();
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal = new GUIStyleState { textColor = other.normal.textColor }; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        // A rough measure of the default 13-pixel font: 7 pixels a character, 16 a line.
        public Vector2 CalcSize(GUIContent content) => new Vector2((content.text ?? "").Length * 7f, 16f);
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
        public static int hotControl { get; set; }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => NextControl() > 0 && Clicked(text);
        public static string TextField(Rect position, string text) => Typed(Focus(NextControl(), position), text);
        public static void DrawTexture(Rect position, Texture image) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        public static void SetNextControlName(string name) => s_nextName = name;
        public static string GetNameOfFocusedControl() => s_names.TryGetValue(GUIUtility.keyboardControl, out var name) ? name ?? "" : "";

        // ---- the frame's GUI pass (driven by Host) ----
        internal static string s_click, s_typed, s_typedControl;
        static readonly System.Collections.Generic.Dictionary<int, string> s_names = new System.Collections.Generic.Dictionary<int, string>();
        static int s_lastId;
        static string s_nextName;

        internal static void BeginPass() { s_lastId = 0; s_nextName = null; }
        internal static void EndPass() { s_click = null; s_typed = null; s_typedControl = null; }
        internal static void ResetState() { EndPass(); s_names.Clear(); GUIUtility.keyboardControl = 0; GUIUtility.hotControl = 0; }

        internal static int NextControl()
        {
            s_names[++s_lastId] = s_nextName;
            s_nextName = null;
            return s_lastId;
        }

        // A mouse button going down inside the field's rect (GUI space: origin top left) gives it the keyboard focus.
        static int Focus(int id, Rect position)
        {
            if (Input.GetMouseButtonDown(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                GUIUtility.keyboardControl = id;
            return id;
        }

        internal static bool Clicked(string text)
        {
            if (s_click == null || s_click != text) return false;
            s_click = null;
            return true;
        }

        internal static string Typed(int id, string text)
        {
            if (s_typed == null) return text;
            bool target = s_typedControl != null ? s_names[id] == s_typedControl : GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl == id;
            if (!target) return text;
            GUIUtility.keyboardControl = id;
            text += s_typed;
            s_typed = null;
            return text;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.NextControl() > 0 && GUI.Clicked(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.NextControl() > 0 && GUI.Clicked(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.Typed(GUI.NextControl(), text);
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) => text;
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }
}
