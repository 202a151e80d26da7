// Stand-in for the Unity engine: UnityEngine.Object (identity, destroyed-equals-null, Destroy, Instantiate, FindObjectsOfType).
// Instantiate clones a GameObject hierarchy with its components. Field copy rule: components of the engine stand-in and
// components never awoken (prefab templates) get every instance field copied; awoken project MonoBehaviours get their
// Unity-serialized fields copied (public or [SerializeField]) and keep their constructor values elsewhere, as in Unity.
// References to objects inside the cloned hierarchy are remapped to the clones; arrays, generic collections and
// [Serializable] classes are deep-copied.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public partial class Object
    {
        static int s_nextId;
        int m_instanceId = Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        internal string m_name = "";

        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
            set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_instanceId;
        public override int GetHashCode() => m_instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn && yn) return true;
            if (xn || yn) return false;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.s_pendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: c.DestroyComponent(); break;
                default:
                    if (obj is ScriptableObject) { Host.Send(obj, "OnDisable"); Host.Send(obj, "OnDestroy"); }
                    obj.m_destroyed = true;
                    break;
            }
        }
        /// <summary>
        /// Empty in this stub, so the target is treated like any other object; Unity moves it into
        /// a scene that survives later scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            var list = Find(type, includeInactive, true);
            return list.Count > 0 ? list[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => (T[])FindObjectsOfType(typeof(T), includeInactive);
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            // an array of the asked type, as Unity gives (callers cast it: `FindObjectsOfType(typeof(T)) as T[]`)
            var list = Find(type, includeInactive, false);
            var r = (Object[])Array.CreateInstance(type, list.Count);
            for (int i = 0; i < r.Length; i++) r[i] = list[i];
            return r;
        }

        static List<Object> Find(Type type, bool includeInactive, bool first)
        {
            var result = new List<Object>();
            foreach (var root in Host.s_roots.ToArray()) Collect(root, type, includeInactive, first, result);
            return result;
        }
        static void Collect(GameObject go, Type type, bool includeInactive, bool first, List<Object> result)
        {
            if (go.m_destroyed || (!includeInactive && !go.m_activeSelf) || (first && result.Count > 0)) return;
            if (type.IsInstanceOfType(go)) result.Add(go);
            foreach (var c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            foreach (var child in go.m_transform.m_children.ToArray()) Collect(child.m_gameObject, type, includeInactive, first, result);
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null) return CloneAsset(original, map);

            var pairs = new List<(Component, Component)>();
            var root = CloneShell(srcGo, null, map, pairs);
            root.m_name = srcGo.m_name + "(Clone)";
            foreach (var (s, d) in pairs) CopyComponent(s, d, map);

            var st = srcGo.m_transform; var rt = root.m_transform;
            if (parent == null || worldSpace)
            {
                rt.m_localPosition = st.position; rt.m_localRotation = st.rotation; rt.m_localScale = st.lossyScale;
            }
            if (parent != null) rt.SetParent(parent, worldSpace);
            if (setPose) { rt.position = pos; rt.rotation = rot; }

            bool inScene = parent == null || parent.m_gameObject.m_inScene;
            if (inScene) root.EnterScene();
            foreach (var (_, d) in pairs)
                if (d is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            if (inScene) Host.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneShell(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_name, false, src.m_transform is RectTransform);
            go.m_activeSelf = src.m_activeSelf; go.m_tag = src.m_tag; go.m_layer = src.m_layer; go.hideFlags = src.hideFlags;
            map[src] = go;
            var t = go.m_transform;
            map[src.m_transform] = t; pairs.Add((src.m_transform, t));
            t.m_localPosition = src.m_transform.m_localPosition; t.m_localRotation = src.m_transform.m_localRotation; t.m_localScale = src.m_transform.m_localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go; go.m_components.Add(n);
                map[c] = n; pairs.Add((c, n));
            }
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var child in src.m_transform.m_children)
                if (!child.m_destroyed) CloneShell(child.m_gameObject, t, map, pairs);
            return go;
        }

        static readonly Assembly s_engine = typeof(Object).Assembly;
        static bool IsCoreType(Type t) => t == null || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                                          || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            dst.hideFlags = src.hideFlags;
            if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
            bool all = !(src is MonoBehaviour mb && mb.m_awoken);
            for (var t = src.GetType(); !IsCoreType(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!(all || t.Assembly == s_engine || IsUnitySerialized(f))) continue;
                    var v = f.GetValue(src);
                    if (v == null)
                    {
                        if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string) || IsDeepCopyable(f.FieldType) || all)
                            f.SetValue(dst, null);
                        continue;
                    }
                    if (v is Object || v is string || f.FieldType.IsValueType || IsDeepCopyable(v.GetType()) || all)
                        f.SetValue(dst, CloneValue(v, map));
                }
        }

        static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            var copy = (Object)original.MemberwiseClone();
            map[original] = copy;
            copy.m_instanceId = Interlocked.Increment(ref s_nextId);
            copy.m_name = original.m_name + "(Clone)";
            for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsValueType) f.SetValue(copy, CloneValue(f.GetValue(copy), map));
            if (copy is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            if (copy is ScriptableObject) { Host.Send(copy, "Awake"); Host.Send(copy, "OnEnable"); }
            return copy;
        }

        internal static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mo) ? mo : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                if (arr.Rank == 1 && !t.GetElementType().IsValueType)
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (!IsDeepCopyable(t)) return v;
            var c = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = c;
            foreach (var f in AllFields(t)) f.SetValue(c, CloneValue(f.GetValue(v), map));
            return c;
        }

        static readonly ConcurrentDictionary<Type, bool> s_deep = new();
        internal static bool IsDeepCopyable(Type t) => s_deep.GetOrAdd(t, x =>
            !x.IsValueType && x != typeof(string) && !typeof(Delegate).IsAssignableFrom(x) && !typeof(Object).IsAssignableFrom(x)
            && (x.IsArray
                || (x.Namespace == "System.Collections.Generic" && typeof(IEnumerable).IsAssignableFrom(x))
                || (x.Assembly != typeof(object).Assembly && !typeof(MemberInfo).IsAssignableFrom(x)
                    && (x.IsDefined(typeof(SerializableAttribute), false) || (x.Assembly == s_engine && !typeof(YieldInstruction).IsAssignableFrom(x))))));

        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new();
        internal static FieldInfo[] AllFields(Type type) => s_fields.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                list.AddRange(x.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            return list.ToArray();
        });

        // Unity's serialization rule for a field: public or [SerializeField]/[SerializeReference], not static/readonly/[NonSerialized].
        internal static bool IsUnitySerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) return false;
            return IsUnitySerializableType(f.FieldType) || f.IsDefined(typeof(SerializeReference), true);
        }
        /// <summary>
        /// Nested containers such as int[][] or List&lt;List&lt;int&gt;&gt; count as serializable
        /// here because the element check recurses into them; Unity does not serialize jagged
        /// arrays or nested containers.
        /// </summary>
        internal static bool IsUnitySerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsUnitySerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsUnitySerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
            if (t.Assembly == s_engine) return !typeof(YieldInstruction).IsAssignableFrom(t);
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }
    }
}
