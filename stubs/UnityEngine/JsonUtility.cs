// Stand-in for the Unity engine: JsonUtility, handed on to Newtonsoft.Json with Unity's rules: fields only (public or
// [SerializeField], not [NonSerialized], static or readonly), named as declared, no UnityEngine.Object references.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Serializes and deserializes through Newtonsoft.Json with one shared settings object, whose
    /// resolver chooses the fields. ToJson calls OnBeforeSerialize before writing. FromJson and
    /// FromJsonOverwrite call OnAfterDeserialize after reading, and FromJsonOverwrite fills the
    /// given object in place. A null object gives an empty string, while null or empty JSON gives
    /// null or leaves the object unchanged.
    /// </summary>
    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings s_settings = Settings(new UnityContractResolver(false));

        internal static JsonSerializerSettings Settings(IContractResolver resolver) => new JsonSerializerSettings
        {
            ContractResolver = resolver,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var o = JsonConvert.DeserializeObject(json, type, s_settings);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }

    // allFields: every instance field of any access level (the prefab/asset files of Resources); otherwise Unity's rule.
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        readonly bool m_allFields;
        public UnityContractResolver(bool allFields) { m_allFields = allFields; IgnoreSerializableInterface = true; IgnoreSerializableAttribute = true; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var list = new List<MemberInfo>();
            var names = new HashSet<string>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object)
                 && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!m_allFields && (f.IsInitOnly || !Object.IsUnitySerialized(f) || typeof(Object).IsAssignableFrom(f.FieldType))) continue;
                    if (names.Add(f.Name)) list.Add(f);
                }
            return list;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.PropertyName = m_allFields && member.Name.StartsWith("<") && member.Name.EndsWith(">k__BackingField")
                ? member.Name.Substring(1, member.Name.Length - 17) : member.Name;
            p.Readable = p.Writable = true;
            p.Ignored = false;
            p.Converter = null;
            return p;
        }
    }
}
