// Stand-in for the Unity engine: Shader (a named placeholder; property ids and global values are stored).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        private Shader() { }

        internal string[] m_properties;   // the properties the shader declares (an asset's "fields"), which Material.HasProperty sees

        // The same name always gives the same Shader, so code may compare shaders by reference.
        public static Shader Find(string name)
        {
            if (name == null) return null;   // Unity finds no shader without a name
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
    }
}
