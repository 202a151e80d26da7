// Stand-in for the Unity engine: Resources, loading "<path>.<ext>" files from Host.ResourcesPath (cached per file).
//   .txt .xml .json .bytes .csv .html .yaml -> TextAsset;  .png .jpg .jpeg -> Texture2D;
//   .prefab -> GameObject template;  .asset -> one Object of any type (a ScriptableObject such as AppVersion, a Material...).
// Path segments match case-insensitively when there is no exact match. Load<T> of a prefab with T a component gives that
// component of the prefab's root, as in Unity.
//
// .prefab file (JSON):
//   { "name": "CommandManager",              // default: the file name
//     "active": true, "tag": "Untagged", "layer": 0,                 // defaults as shown
//     "position": [0,0,0], "rotation": [0,0,0], "scale": [1,1,1],   // local; rotation in Euler degrees; [x,y,z] or {"x":..}
//     "components": [
//       { "type": "LORREDOR.Command.CommandManager",   // full type name (a unique short name also works), any loaded assembly
//         "enabled": true,
//         "fields": { "someField": 3, "target": "@child/path", "logo": "res:Textures/Logo", "names": ["a", "b"] } } ],
//     "children": [ { "name": "child", ...same shape... } ] }
//   "fields" set instance fields by name (any access level, base classes too) through Newtonsoft conversion; nested plain
//   objects follow the same rule; a LayerMask field may be given as its layers' names, ["Pickable", "ManipGizmo"].
//   In a field (or array/list element) of a UnityEngine.Object type or an interface type:
//   "@a/b" is the GameObject at path a/b under the prefab root ("@" alone is the root), or the component of the field's type
//   on it; "res:Some/Path" is another resource; an object { "type": ..., "fields": ... } is an inline asset (as a .asset file).
//   A component entry of type UnityEngine.Transform or UnityEngine.RectTransform sets the GameObject's own transform.
//   After loading, Unity-serialized fields left null get Unity's defaults: "" for strings, empty arrays and lists, new
//   [Serializable] objects.
//   Resources.Load returns the template: outside the scene, no messages sent, not found by Find*; Instantiate clones it
//   into the scene (Awake/OnEnable then run).
//
// .asset file (JSON): { "type": "AppVersion", "name": "AppVersion", "fields": { "_major": 4, "_label": "" } }
//   An instance of the type (the parameterless constructor, else the one with fewest parameters given defaults), fields set
//   as above; ISerializationCallbackReceiver.OnAfterDeserialize is called; a ScriptableObject then gets Awake and OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] s_textExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var file in FindFiles(path))
            {
                var obj = LoadFile(file);
                if (obj == null) continue;
                if (systemTypeInstance.IsInstanceOfType(obj)) return obj;
                if (obj is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    var c = go.GetComponent(systemTypeInstance);
                    if (c != null) return c;
                }
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);

        static IEnumerable<string> FindFiles(string path)
        {
            var parts = path.Replace('\\', '/').Trim('/').Split('/');
            var dir = Host.ResourcesPath;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return Array.Empty<string>();
                var exact = Path.Combine(dir, parts[i]);
                dir = Directory.Exists(exact) ? exact
                    : Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return Array.Empty<string>();
            }
            if (!Directory.Exists(dir)) return Array.Empty<string>();
            var name = parts[parts.Length - 1];
            var files = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).ToList();
            if (files.Count == 0)
                files = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)).ToList();
            return files.OrderBy(f => Path.GetExtension(f).ToLowerInvariant() switch { ".prefab" => 0, ".asset" => 1, _ => 2 }).ThenBy(f => f, StringComparer.Ordinal);
        }

        static Object LoadFile(string file)
        {
            if (s_cache.TryGetValue(file, out var cached) && cached != null) return cached;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            Object obj = null;
            try
            {
                if (s_textExt.Contains(ext)) obj = new TextAsset(File.ReadAllBytes(file));
                else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    obj = tex;
                }
                else if (ext == ".prefab") obj = BuildPrefab(JObject.Parse(File.ReadAllText(file)), name);
                else if (ext == ".asset") obj = BuildAsset(JObject.Parse(File.ReadAllText(file)), name, null);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot load " + file + ": " + e.Message);
                return null;
            }
            if (obj == null) return null;
            if (string.IsNullOrEmpty(obj.m_name)) obj.m_name = name;
            s_cache[file] = obj;
            return obj;
        }

        // ---- prefab and asset building ----
        // A description of either kind (an asset when it has "type" and no "components"); AssetBundle uses it too.
        internal static Object BuildFromJson(string json)
        {
            var j = JObject.Parse(json);
            return j["type"] != null && j["components"] == null ? BuildAsset(j, null, null) : BuildPrefab(j, "GameObject");
        }

        internal static GameObject BuildPrefab(JObject j, string defaultName)
        {
            var fields = new List<(object, JObject)>();
            var root = BuildGameObject(j, null, defaultName, fields);
            var ser = JsonSerializer.Create(JsonUtility.Settings(new UnityContractResolver(true)));
            ser.Converters.Add(new ObjectRefConverter(root));
            foreach (var (target, f) in fields) if (f != null) ApplyFields(target, f, ser);
            foreach (var (target, _) in fields) FillDefaults(target, 0);
            foreach (var (target, _) in fields) (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return root;
        }

        static GameObject BuildGameObject(JObject j, Transform parent, string defaultName, List<(object, JObject)> fields)
        {
            var go = new GameObject((string)j["name"] ?? defaultName, false, false);
            go.m_activeSelf = (bool?)j["active"] ?? true;
            go.m_tag = (string)j["tag"] ?? "Untagged";
            go.m_layer = (int?)j["layer"] ?? 0;
            var t = go.m_transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            if (j["position"] != null) t.m_localPosition = ReadVector3(j["position"]);
            if (j["rotation"] != null) t.m_localRotation = Quaternion.Euler(ReadVector3(j["rotation"]));
            if (j["scale"] != null) t.m_localScale = ReadVector3(j["scale"]);
            var created = new HashSet<Component>();
            if (j["components"] is JArray comps)
                foreach (JObject cj in comps)
                {
                    var type = ResolveType((string)cj["type"]);
                    if (type == null) { Debug.LogError("Resources: unknown component type " + cj["type"]); continue; }
                    var c = go.m_components.FirstOrDefault(x => x.GetType() == type && !created.Contains(x)) ?? go.AddComponent(type);
                    created.Add(c);
                    if (c is Behaviour b && cj["enabled"] != null) b.m_enabled = (bool)cj["enabled"];
                    fields.Add((c, cj["fields"] as JObject));
                }
            if (j["children"] is JArray children)
                foreach (JObject cj in children) BuildGameObject(cj, go.m_transform, "GameObject", fields);
            return go;
        }

        internal static Object BuildAsset(JObject j, string defaultName, JsonSerializer ser)
        {
            var type = ResolveType((string)j["type"]);
            if (type == null) throw new Exception("unknown type " + j["type"]);
            var obj = (Object)Create(type);
            obj.m_name = (string)j["name"] ?? defaultName ?? "";
            if (ser == null)
            {
                ser = JsonSerializer.Create(JsonUtility.Settings(new UnityContractResolver(true)));
                ser.Converters.Add(new ObjectRefConverter(null));
            }
            if (j["fields"] is JObject f) ApplyFields(obj, f, ser);
            FillDefaults(obj, 0);
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            if (obj is ScriptableObject) { Host.Send(obj, "Awake"); Host.Send(obj, "OnEnable"); }
            return obj;
        }

        static object Create(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.GetParameters().All(p => p.ParameterType != type))
                .OrderBy(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }

        static void ApplyFields(object target, JObject fields, JsonSerializer ser)
        {
            foreach (var prop in fields.Properties())
            {
                var f = Object.AllFields(target.GetType()).FirstOrDefault(x => x.Name == prop.Name)
                        ?? Object.AllFields(target.GetType()).FirstOrDefault(x => x.Name == "<" + prop.Name + ">k__BackingField");
                if (f == null) { Debug.LogWarning("Resources: no field '" + prop.Name + "' on " + target.GetType().FullName); continue; }
                f.SetValue(target, f.FieldType == typeof(LayerMask) && prop.Value is JArray layers   // a LayerMask: its layers' names
                    ? (LayerMask)LayerMask.GetMask(layers.Select(n => (string)n).ToArray()) : prop.Value.ToObject(f.FieldType, ser));
            }
        }

        static void FillDefaults(object obj, int depth)
        {
            if (obj == null || depth > 7) return;
            foreach (var f in Object.AllFields(obj.GetType()))
            {
                if (!Object.IsUnitySerialized(f) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var v = f.GetValue(obj);
                var t = f.FieldType;
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsClass && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        v = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (t.IsClass && t != typeof(string) && !t.IsArray && !(v is IList)) FillDefaults(v, depth + 1);
            }
        }

        static Vector3 ReadVector3(JToken t) => t is JArray a
            ? new Vector3((float)a[0], (float)a[1], (float)a[2])
            : new Vector3((float?)t["x"] ?? 0f, (float?)t["y"] ?? 0f, (float?)t["z"] ?? 0f);

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static bool s_referencesLoaded;
        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_types.TryGetValue(name, out var found)) return found;
            var type = FindType(name);
            if (type == null && !s_referencesLoaded)
            {
                s_referencesLoaded = true;
                foreach (var an in Assembly.GetEntryAssembly()?.GetReferencedAssemblies() ?? Array.Empty<AssemblyName>())
                    try { Assembly.Load(an); } catch (Exception) { }
                type = FindType(name);
            }
            return s_types[name] = type;
        }
        static Type FindType(string name)
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in asms) { var t = a.GetType(name, false); if (t != null) return t; }
            var matches = asms.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(t => t.Name == name && !t.IsGenericTypeDefinition).Distinct().ToList();
            return matches.Count == 1 ? matches[0] : null;
        }

        // "@path", "res:path" and inline assets in fields of UnityEngine.Object or interface type.
        sealed class ObjectRefConverter : JsonConverter
        {
            readonly GameObject m_root;
            public ObjectRefConverter(GameObject root) { m_root = root; }
            public override bool CanWrite => false;
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t) || t.IsInterface && !typeof(IEnumerable).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                if (token is JObject jo) return BuildAsset(jo, null, serializer);
                var s = (string)token;
                if (s.StartsWith("res:")) return Pick(Load(s.Substring(4)), type);
                if (s.StartsWith("@") && m_root != null)
                {
                    var p = s.Substring(1).Trim('/');
                    var t = p.Length == 0 || p == "." ? m_root.m_transform : m_root.m_transform.Find(p);
                    if (t != null) return Pick(t.m_gameObject, type);
                }
                Debug.LogWarning("Resources: cannot resolve reference '" + s + "'");
                return null;
            }

            static object Pick(Object o, Type type)
            {
                if (o == null) return null;
                if (type.IsInstanceOfType(o)) return o;
                if (o is Component c) o = c.m_gameObject;
                return o is GameObject go ? go.GetComponent(type) : null;
            }
        }
    }
}
