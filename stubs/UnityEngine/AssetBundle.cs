// Stand-in for the Unity engine: AssetBundle (a plain file like a Resources prefab, built by its JSON) and AssetBundleCreateRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly List<Object> _assets = new List<Object>();

        private AssetBundle() { }

        public Object mainAsset => _assets.Count > 0 ? _assets[0] : null;

        // Unity logs an error and gives null for data it cannot read.
        internal static AssetBundle FromBytes(byte[] binary)
        {
            try
            {
                if (binary == null || binary.Length == 0) throw new InvalidDataException("empty data");
                // Reads the bytes as UTF-8 JSON. Unity expects its binary bundle format, so a real
                // bundle file fails here, and this returns null.
                var json = Encoding.UTF8.GetString(binary);
                if (Newtonsoft.Json.Linq.JObject.Parse(json)["assets"] is Newtonsoft.Json.Linq.JArray assets) return FromAssetList(assets);
                Object main = Resources.BuildFromJson(json);
                if (main == null) throw new InvalidDataException("no asset");
                var bundle = new AssetBundle { name = main.name };
                bundle._assets.Add(main);
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory': " + e.Message);
                return null;
            }
        }

        // The API stand-in's bundle: {"assets":[{"name","type":"GameObject","gameObject":{...prefab...}}, {"name","type":"TextAsset","text"}]};
        // {"name","type":"AnimationClip","length","isLooping"} is a clip (no curves);
        // in a prefab, a MeshFilter's or SkinnedMeshRenderer's "mesh": {"primitive":"Cube","center","size"} is a placeholder box and a MeshRenderer's
        // "materials": [{"name","shader","color"}] its materials.
        static AssetBundle FromAssetList(Newtonsoft.Json.Linq.JArray assets)
        {
            var bundle = new AssetBundle();
            foreach (Newtonsoft.Json.Linq.JObject a in assets)
            {
                Object asset;
                if ((string)a["type"] == "TextAsset") asset = new TextAsset((string)a["text"]);
                else if ((string)a["type"] == "AnimationClip") asset = new AnimationClip { length = (float?)a["length"] ?? 1f, isLooping = (bool?)a["isLooping"] ?? false };
                else if ((string)a["type"] == "GameObject")
                {
                    var go = (Newtonsoft.Json.Linq.JObject)a["gameObject"].DeepClone();
                    var built = Resources.BuildPrefab(go, (string)a["name"]);
                    ApplyPlaceholders(built, go);
                    asset = built;
                }
                else continue;
                asset.name = (string)a["name"];
                bundle._assets.Add(asset);
            }
            // A list with no known asset type throws here. The catch in FromBytes turns that into
            // a logged error and a null bundle.
            if (bundle._assets.Count == 0) throw new InvalidDataException("no asset");
            bundle.name = bundle._assets[0].name;
            return bundle;
        }

        static void ApplyPlaceholders(GameObject go, Newtonsoft.Json.Linq.JObject j)
        {
            if (j["components"] is Newtonsoft.Json.Linq.JArray comps)
                foreach (Newtonsoft.Json.Linq.JObject c in comps)
                {
                    if (c["mesh"] is Newtonsoft.Json.Linq.JObject m && go.GetComponent<MeshFilter>() is MeshFilter filter)
                        filter.sharedMesh = Box(ReadVector(m["center"], Vector3.zero), ReadVector(m["size"], Vector3.one), (string)m["name"] ?? go.name);
                    if (c["mesh"] is Newtonsoft.Json.Linq.JObject sm && go.GetComponent<SkinnedMeshRenderer>() is SkinnedMeshRenderer skinned)
                        skinned.sharedMesh = Box(ReadVector(sm["center"], Vector3.zero), ReadVector(sm["size"], Vector3.one), (string)sm["name"] ?? go.name);
                    if (c["materials"] is Newtonsoft.Json.Linq.JArray mats && go.GetComponent<Renderer>() is Renderer renderer)
                    {
                        var list = new List<Material>();
                        foreach (Newtonsoft.Json.Linq.JObject mj in mats)
                        {
                            var mat = new Material(Shader.Find((string)mj["shader"] ?? "Standard")) { name = (string)mj["name"] ?? "material" };
                            if (mj["color"] != null && ColorUtility.TryParseHtmlString((string)mj["color"], out var color)) mat.color = color;
                            list.Add(mat);
                        }
                        renderer.sharedMaterials = list.ToArray();
                    }
                }
            if (j["children"] is Newtonsoft.Json.Linq.JArray children)
                for (int i = 0; i < children.Count && i < go.transform.childCount; i++)
                    ApplyPlaceholders(go.transform.GetChild(i).gameObject, (Newtonsoft.Json.Linq.JObject)children[i]);
        }

        static Vector3 ReadVector(Newtonsoft.Json.Linq.JToken t, Vector3 fallback) =>
            t is Newtonsoft.Json.Linq.JArray v && v.Count == 3 ? new Vector3((float)v[0], (float)v[1], (float)v[2]) : fallback;

        // A box: 6 faces of 4 vertices, with normals and UVs.
        static Mesh Box(Vector3 center, Vector3 size, string name)
        {
            var h = size * 0.5f;
            var normals = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            var vertices = new List<Vector3>(); var ns = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
            foreach (var n in normals)
            {
                var u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                var v = Vector3.Cross(n, u);
                int start = vertices.Count;
                foreach (var (su, sv) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                {
                    var p = n + u * su + v * sv;
                    vertices.Add(center + Vector3.Scale(p, h)); ns.Add(n); uvs.Add(new Vector2((su + 1) / 2, (sv + 1) / 2));
                }
                tris.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });   // clockwise seen from outside (Unity front faces)
            }
            var mesh = new Mesh { name = name, vertices = vertices.ToArray(), normals = ns.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The bundle is built inside this call, before the request is returned; Unity's request
        /// completes over later frames.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(FromBytes(binary));

        // Matches the asset's name, with or without a path and extension, ignoring case.
        public Object LoadAsset(string name)
        {
            string shortName = Path.GetFileNameWithoutExtension(name ?? "");
            foreach (var a in _assets)
                if (a != null && (string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(a.name, shortName, StringComparison.OrdinalIgnoreCase)))
                    return a;
            return null;
        }

        /// <summary>
        /// Takes the first asset with a matching name and casts it. If that asset is not a T, the
        /// result is null even when a later asset with the same name is a T, whereas Unity filters
        /// by type.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;

        public T[] LoadAllAssets<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var a in _assets)
                if (a is T t && t != null) result.Add(t);
            return result.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var a in _assets) DestroyImmediate(a, true);
            _assets.Clear();
            DestroyImmediate(this, true);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(true) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; }
    }
}
