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
                Object main = Resources.BuildFromJson(Encoding.UTF8.GetString(binary));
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
