// Stand-in for the Unity engine: Material (shader, property store, keywords, tags), MaterialPropertyBlock, MaterialGlobalIlluminationFlags.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public partial class Material : Object
    {
        private Dictionary<int, object> _props = new Dictionary<int, object>();
        private HashSet<string> _keywords = new HashSet<string>();
        private Dictionary<string, string> _tags = new Dictionary<string, string>();
        private int _renderQueue = -1;
        internal object instanceOwner;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _props = new Dictionary<int, object>(source._props);
            _keywords = new HashSet<string>(source._keywords);
            _tags = new Dictionary<string, string>(source._tags);
            _renderQueue = source._renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        // -1 means "the shader's queue"; the placeholder shaders all sit in the geometry queue.
        public int renderQueue { get => _renderQueue < 0 ? 2000 : _renderQueue; set => _renderQueue = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        private static int Id(string name) => Shader.PropertyToID(name);
        private object Get(int id) => _props.TryGetValue(id, out var v) ? v : null;

        /// <summary>
        /// Unlike Unity, where HasProperty asks only the shader, a name set on this material
        /// through any setter also counts as a property here, even if the shader lists no such
        /// name.
        /// </summary>
        public bool HasProperty(string name) => _props.ContainsKey(Id(name)) || shader?.m_properties != null && System.Array.IndexOf(shader.m_properties, name) >= 0;

        public void SetFloat(string name, float value) => _props[Id(name)] = value;
        public void SetInt(string name, int value) => _props[Id(name)] = (float)value;
        public float GetFloat(string name) => Get(Id(name)) is float f ? f : 0f;

        public void SetColor(string name, Color value) => _props[Id(name)] = value;
        public Color GetColor(string name) => Get(Id(name)) switch
        {
            Color c => c,
            Vector4 v => new Color(v.x, v.y, v.z, v.w),
            _ => name == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f),
        };

        public void SetVector(string name, Vector4 value) => _props[Id(name)] = value;

        public void SetTexture(string name, Texture value) => _props[Id(name)] = new TextureSlot { texture = value };
        public void SetTexture(int nameID, Texture value) => _props[nameID] = new TextureSlot { texture = value };
        public Texture GetTexture(string name) => GetTexture(Id(name));
        public Texture GetTexture(int nameID) => Get(nameID) is TextureSlot t ? t.texture : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val)) _tags.Remove(tag); else _tags[tag] = val;
        }
        /// <summary>
        /// searchFallbacks is ignored and only tags set with SetOverrideTag are read; Unity also
        /// returns tags the shader declares and, when asked, those of its fallbacks.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => _tags.TryGetValue(tag, out var v) ? v : "";

        /// <summary>
        /// Nothing is set up for drawing and the result is always true; Unity activates the pass
        /// and can return false.
        /// </summary>
        public bool SetPass(int pass) => true;

        // A texture slot is a property even while it holds no texture.
        private sealed class TextureSlot { public Texture texture; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _props = new Dictionary<int, object>();

        public MaterialPropertyBlock() { }

        public void SetInt(string name, int value) => _props[Shader.PropertyToID(name)] = (float)value;
        public void SetInt(int nameID, int value) => _props[nameID] = (float)value;
        public void SetTexture(int nameID, Texture value) => _props[nameID] = value;
        public void Clear() => _props.Clear();
    }
}
