// Stand-in for the Unity engine: Host, the frame loop a start program drives (Unity's player loop without rendering).
// One frame: Start for behaviours not started yet, Update, coroutines waiting on null/WaitForSeconds/AsyncOperation,
// Start for behaviours created meanwhile, LateUpdate, screen cameras' OnPostRender, OnGUI, WaitForEndOfFrame coroutines, deferred Destroy; then Time advances.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static string s_resourcesPath;
        public static string ResourcesPath
        {
            get => s_resourcesPath ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set => s_resourcesPath = value;
        }

        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }
        public static List<string> OpenedURLs { get; } = new List<string>();   // what Application.OpenURL was asked to open
        public static void SetFocus(bool focused) => Application.SetFocus(focused);   // the window gains or loses the focus

        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> s_poll = new List<Coroutine>();
        internal static List<Coroutine> s_endOfFrame = new List<Coroutine>();
        internal static readonly List<(Object obj, float time)> s_pendingDestroy = new List<(Object, float)>();
        internal static int s_tick;

        public static List<GameObject> SceneObjects() => new List<GameObject>(s_roots);

        // Real-time pacing: when above 0, a frame lasts at least this many seconds (the player runs at its frame rate).
        public static float FrameSeconds { get; set; }
        static readonly System.Diagnostics.Stopwatch s_frameClock = System.Diagnostics.Stopwatch.StartNew();

        public static void Frame()
        {
            s_tick++;
            s_behaviours.RemoveAll(b => b.m_destroyed);
            RunStarts();
            foreach (var b in System.Linq.Enumerable.OrderBy(s_behaviours.ToArray(), b => ExecutionOrder.TryGetValue(b.GetType(), out var order) ? order : 0))
                if (!b.m_destroyed && b.m_started && b.m_enabledSent) Send(b, "Update");

            var poll = s_poll; s_poll = new List<Coroutine>();
            foreach (var c in poll)
            {
                if (c.m_done) continue;
                if (s_tick >= c.m_readyTick && (c.m_until == null || c.m_until())) { c.m_until = null; c.Step(); }
                else s_poll.Add(c);
            }

            RunStarts();   // behaviours created during Update or coroutines start before the end of the frame, as in Unity
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_started && b.m_enabledSent) Send(b, "LateUpdate");

            foreach (var camera in Object.FindObjectsOfType<Camera>())   // the screen cameras render (nothing is drawn): their scripts' OnPostRender
                if (camera.enabled && camera.targetTexture == null) camera.PostRender();

            GUI.BeginPass();   // the immediate-mode GUI: OnGUI once a frame on the enabled behaviours
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_started && b.m_enabledSent) Send(b, "OnGUI");
            GUI.EndPass();

            var eof = s_endOfFrame; s_endOfFrame = new List<Coroutine>();
            foreach (var c in eof) if (!c.m_done) c.Step();

            ProcessDestroys(false);
            Input.EndFrame();
            Time.Advance();
            var wait = FrameSeconds - s_frameClock.Elapsed.TotalSeconds;
            if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            s_frameClock.Restart();
        }

        // The project settings' Script Execution Order: the Update of a behaviour type of a lower order runs first (default 0;
        // equal orders keep the order the behaviours were created in).
        public static Dictionary<Type, int> ExecutionOrder { get; } = new Dictionary<Type, int>();

        // The keys go down together, stay down for one frame, and are released (GetKeyUp in the next frame).
        public static void PressKeys(params KeyCode[] keys)
        {
            Input.s_pressed.UnionWith(keys);
            try { Frame(); } finally { Input.s_pressed.Clear(); Input.s_released.UnionWith(keys); }
        }

        // A click on the immediate-mode GUI button (or toggle) showing this text, answered during the next frame's OnGUI.
        public static void ClickGUI(string text)
        {
            GUI.s_click = text;
            Frame();
        }

        // Text typed (over one frame) into the text field named `controlName` (GUI.SetNextControlName), or else the
        // focused text field, or else the first one drawn; the field then has the keyboard focus.
        public static void TypeGUI(string text, string controlName = null)
        {
            GUI.s_typed = text;
            GUI.s_typedControl = controlName;
            Frame();
        }

        // The program runs inside the Unity editor (Application.isEditor), not as a built player.
        public static bool RunAsEditor { get; set; }

        // The keys stay down (GetKey) until ReleaseKeys, e.g. a modifier held through a mouse drag.
        public static void HoldKeys(params KeyCode[] keys) => Input.s_held.UnionWith(keys);
        public static void ReleaseKeys() { Input.s_released.UnionWith(Input.s_held); Input.s_held.Clear(); }

        // The pointer moves to a screen position (pixels, origin bottom left) over one frame.
        public static void MoveMouse(Vector3 position)
        {
            Input.s_mouseDelta = new Vector2(position.x - Input.s_mousePosition.x, position.y - Input.s_mousePosition.y);
            Input.s_mousePosition = position;
            Frame();
        }

        // A mouse button goes down at `from` (one frame), the pointer moves to `to` in `steps` frames with it held, and it is released there.
        public static void DragMouse(int button, Vector3 from, Vector3 to, int steps = 10)
        {
            Input.s_mousePosition = from;
            Input.s_button[button] = Input.s_buttonDown[button] = true;
            Frame();
            for (int i = 1; i <= steps; i++) MoveMouse(Vector3.Lerp(from, to, (float)i / steps));
            Input.s_button[button] = false; Input.s_buttonUp[button] = true;
            Frame();
        }

        public static void ClickMouse(int button, Vector3 position) => DragMouse(button, position, position, 0);

        // The wheel turns by `delta` ("Mouse ScrollWheel") for one frame with the pointer at `position`.
        public static void ScrollMouse(Vector3 position, float delta)
        {
            Input.s_mousePosition = position;
            Input.s_scroll = delta;
            Frame();
        }

        public static bool Run(Func<bool> until, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (until()) return true;
                Frame();
            }
            return until();
        }

        public static void Reset()
        {
            foreach (var root in s_roots.ToArray()) Object.DestroyImmediate(root);
            ProcessDestroys(true);
            s_roots.Clear();
            s_behaviours.Clear();
            s_poll.Clear();
            s_endOfFrame.Clear();
            s_tick = 0;
            QuitRequested = false;
            ExitCode = 0;
            OpenedURLs.Clear();
            Input.ResetState();
            GUI.ResetState();
            RunAsEditor = false;
            Application.ResetState();
            Time.ResetState();
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var b in s_behaviours.ToArray())
                    if (!b.m_destroyed && !b.m_started && b.m_enabledSent) { b.m_started = true; any = true; Send(b, "Start"); }
            }
        }

        static void ProcessDestroys(bool all)
        {
            while (true)
            {
                var ready = s_pendingDestroy.FindAll(p => all || p.time <= Time.time);
                if (ready.Count == 0) return;
                s_pendingDestroy.RemoveAll(p => all || p.time <= Time.time);
                foreach (var p in ready) Object.DestroyImmediate(p.obj, true);
            }
        }

        // ---- activation: Awake once when first active, OnEnable/OnDisable when "active and enabled" changes ----
        internal static void Refresh(GameObject go)
        {
            if (!go.m_inScene || go.m_destroyed) return;
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb) RefreshComponent(mb);
            foreach (var child in go.m_transform.m_children.ToArray()) Refresh(child.m_gameObject);
        }

        internal static void RefreshComponent(MonoBehaviour mb)
        {
            var go = mb.m_gameObject;
            if (go == null || !go.m_inScene || mb.m_destroyed) return;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
                if (mb.m_destroyed) return;
                active = go.activeInHierarchy;
            }
            bool want = active && mb.m_enabled && mb.m_awoken;
            if (want != mb.m_enabledSent)
            {
                mb.m_enabledSent = want;
                Send(mb, want ? "OnEnable" : "OnDisable");
            }
            if (!active && mb.m_coroutines.Count > 0) mb.StopAllCoroutines();
        }

        // ---- messages by reflection (any access level, most derived declaration) ----
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name) => s_messages.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(k.Item2, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        });

        internal static void Send(Object target, string message)
        {
            var m = FindMessage(target.GetType(), message);
            if (m != null) Invoke(target, m, null);
        }

        internal static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
        }

        internal static void SendToAll(string message)
        {
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_awoken) Send(b, message);
        }
    }
}
