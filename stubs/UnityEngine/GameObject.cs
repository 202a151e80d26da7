// Stand-in for the Unity engine: GameObject (components, activation, Find, SendMessage, destruction).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public partial class GameObject
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_inScene;          // false for prefab templates loaded by Resources and clones under construction
        internal string m_tag = "Untagged";
        internal int m_layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, false) { }
        public GameObject(string name, params Type[] components) : this(name, true, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene, bool rect)
        {
            m_name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            m_inScene = inScene;
            if (inScene) Host.s_roots.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);
        /// <summary>
        /// The setter stores any integer here, unlike Unity, which logs an error and does not
        /// change the layer for a value outside 0 to 31.
        /// </summary>
        public int layer { get => m_layer; set => m_layer = value; }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list; CompareTag then simply compares strings.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value; }
        public bool CompareTag(string tag) => m_tag == tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            if (m_inScene) Host.Refresh(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType == typeof(RectTransform)) return m_transform as RectTransform ?? ReplaceTransform();
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (m_inScene && c is MonoBehaviour mb) { Host.s_behaviours.Add(mb); Host.RefreshComponent(mb); }
            return c;
        }

        RectTransform ReplaceTransform()
        {
            var old = m_transform;
            var rt = new RectTransform { m_gameObject = this, m_parent = old.m_parent, m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale };
            rt.m_children.AddRange(old.m_children);
            foreach (var c in rt.m_children) c.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            m_components[0] = rt;
            m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => Cast<T>(GetComponents(typeof(T)));
        public Component[] GetComponents(Type type)
        {
            var r = new List<Component>();
            foreach (var c in m_components) if (type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            CollectChildren(type, includeInactive, r, true);
            return r.Count > 0 ? r[0] : null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            CollectChildren(type, includeInactive, r, false);
            return r.ToArray();
        }
        // The GameObject it is called on is always searched, active or not (as Unity documents); below it, only the
        // children set active (an inactive root does not hide its active children: NoteWindow reads its hidden bubble's Text).
        void CollectChildren(Type type, bool includeInactive, List<Component> r, bool first, bool self = true)
        {
            if (!includeInactive && !m_activeSelf && !self) return;
            foreach (var c in m_components)
                if (type.IsInstanceOfType(c)) { r.Add(c); if (first) return; }
            foreach (var child in m_transform.m_children)
            {
                child.m_gameObject.CollectChildren(type, includeInactive, r, first, false);
                if (first && r.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var r = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                    r.AddRange(t.m_gameObject.GetComponents<T>());
            return r.ToArray();
        }

        static T[] Cast<T>(Component[] cs)
        {
            var r = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i];
            return r;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (var root in Host.s_roots)
                {
                    if (root.m_name != first || !root.activeInHierarchy) continue;
                    var t = i < 0 ? root.m_transform : root.m_transform.Find(path.Substring(i + 1));
                    if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
                }
                return null;
            }
            foreach (var root in Host.s_roots)
            {
                var r = FindActive(root, name);
                if (r != null) return r;
            }
            return null;
        }
        static GameObject FindActive(GameObject go, string name)
        {
            if (go.m_destroyed || !go.m_activeSelf) return null;
            if (go.m_name == name) return go;
            foreach (var c in go.m_transform.m_children)
            {
                var r = FindActive(c.m_gameObject, name);
                if (r != null) return r;
            }
            return null;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!SendToComponents(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy) return false;
            bool any = SendToComponents(methodName, parameter);
            foreach (var child in m_transform.m_children.ToArray()) any |= child.m_gameObject.Broadcast(methodName, parameter);
            return any;
        }
        bool SendToComponents(string methodName, object value)
        {
            bool any = false;
            foreach (var c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (var mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (mi.Name == methodName && mi.GetParameters().Length <= 1) { m = mi; if (mi.GetParameters().Length == (value == null ? 0 : 1)) break; }
                    if (m == null) continue;
                    any = true;
                    Host.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                    break;
                }
            }
            return any;
        }

        // ---- scene membership and destruction ----
        internal void EnterScene()
        {
            if (m_transform.m_parent == null && !Host.s_roots.Contains(this)) Host.s_roots.Add(this);
            MarkInScene(this);
        }
        static void MarkInScene(GameObject go)
        {
            go.m_inScene = true;
            foreach (var c in go.m_components) if (c is MonoBehaviour mb) Host.s_behaviours.Add(mb);
            foreach (var child in go.m_transform.m_children) MarkInScene(child.m_gameObject);
        }

        internal void DestroyTree()
        {
            var all = new List<GameObject>();
            CollectTree(this, all);
            foreach (var go in all)
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_enabledSent && !mb.m_destroyed) { mb.m_enabledSent = false; Host.Send(mb, "OnDisable"); }
            foreach (var go in all)
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Host.Send(mb, "OnDestroy");
            foreach (var go in all)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            var p = m_transform.m_parent;
            if (p != null) p.m_children.Remove(m_transform);
            else Host.s_roots.Remove(this);
        }
        static void CollectTree(GameObject go, List<GameObject> all)
        {
            if (go.m_destroyed) return;
            all.Add(go);
            foreach (var c in go.m_transform.m_children) CollectTree(c.m_gameObject, all);
        }
    }
}
