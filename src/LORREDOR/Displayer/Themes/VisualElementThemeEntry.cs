/*
 * Loads a theme's asset bundle and provides an instance of its prefab. LoadResources asks
 * DataLoadingManager for the bundle, and OnAssetBundleAvailable stores it and calls
 * OnResourcesLoaded. Subclasses override that method; the base version calls the callback passed
 * to LoadResources. The TemplateInstance getter instantiates the prefab lazily and also reads
 * shaderDictionary.txt as JSON, which GetShaderNameForMaterial then uses.
 */
using System;
using UnityEngine;

namespace LORREDOR.Displayer.Themes
{
    public class VisualElementThemeEntry
    {
        /// <summary>
        /// Returned by GetShaderNameForMaterial when no dictionary is loaded; callers compare
        /// against it.
        /// </summary>
        public const string dictionary_unavailable = "dictionary_unavailable";
        private string _uuid;
        private string _id;
        private int _modificationDate;
        private string _templateURL;
        private AssetBundle _assetBundle;
        protected GameObject _templateInstance;
        Action<VisualElementThemeEntry> _onVisualElementThemeEntryAvailable;

        public string Id
        {
            // A null id reads as an empty string.
            get { return _id ?? string.Empty; }
            set { _id = value; }
        }

        public string TemplateURL
        {
            get { return _templateURL; }
            set { _templateURL = value; }
        }

        public GameObject TemplateInstance
        {
            get
            {
                // Unity's null check also treats a destroyed object as null, so a destroyed
                // instance is instantiated again from the bundle.
                if (_templateInstance == null)
                {
                    if (_assetBundle != null)
                    {
                        _templateInstance = GameObject.Instantiate(AssetbundleUtils.GetPrefabAsset(_assetBundle));
                        _templateInstance.name = "VisualElementThemeTemplate_" + _id;

                        // The shader dictionary is only read when an instance is created from the
                        // bundle; a template assigned through the setter brings no dictionary.
                        TextAsset shaderTextAsset = _assetBundle.LoadAsset("shaderDictionary.txt") as TextAsset;
                        if (shaderTextAsset != null)
                        {
                            m_shaderDictionary = JsonUtility.FromJson<ShaderDictionary>(shaderTextAsset.text);
                        }
                    }
                    else
                    {
                        Logger.LogError("Unable to instantiate Visual Element theme asset bundle as it is undefined!\n");
                    }
                }

                return _templateInstance;
            }
            set
            {
                _templateInstance = value;
                if (_templateInstance != null)
                {
                    _templateInstance.name = "VisualElementThemeTemplate_" + _id;
                }
                else
                {
                    Logger.LogError("Set undefined Template instance to Visual element theme id : " + _id + "\n");
                }
            }
        }

        private ShaderDictionary m_shaderDictionary;

        public string GetShaderNameForMaterial(string matName)
        {
            if (m_shaderDictionary == null)
            {
                return dictionary_unavailable;
            }
            return m_shaderDictionary.GetShader(matName);
        }

        public VisualElementThemeEntry(string id, string templateURL, string uuid, int modificationDate)
        {
            _uuid = uuid;
            _modificationDate = modificationDate;
            _id = id;
            _templateURL = templateURL;
            _assetBundle = null;
            _templateInstance = null;
            _onVisualElementThemeEntryAvailable = null;
        }

        public void LoadResources(Action<VisualElementThemeEntry> onVisualElementThemeEntryAvailable)
        {
            if (!string.IsNullOrEmpty(_templateURL))
            {
                _onVisualElementThemeEntryAvailable = onVisualElementThemeEntryAvailable;
                // The third argument joins uuid and modification date, e.g. uuid "a1" with date 5
                // gives "a15".
                DataLoadingManager.Instance.GetAssetBundle(_uuid, _templateURL, _uuid + _modificationDate.ToString(), OnAssetBundleAvailable);
            }
            else
            {
                Logger.LogError("Visual element theme URL is undefined!\n");
            }
        }

        public void OnAssetBundleAvailable(AssetBundle assetBundle, string url)
        {
            // A null bundle is logged, but it is still stored and OnResourcesLoaded still runs.
            if (assetBundle == null)
            {
                Logger.LogError("Asset bundle is null from " + url + "!\n");
            }

            _assetBundle = assetBundle;

            OnResourcesLoaded();
        }

        protected virtual void OnResourcesLoaded()
        {
            _onVisualElementThemeEntryAvailable(this);
        }
    }
}
