/*
 * Loads and caches assets for the scene, and lives as a single instance. It handles textures
 * downloaded over the network with reference counts, asset bundles keyed by checksum, bay themes
 * fetched through a services call, and catalog library entries gathered into filtered catalog
 * queries. Callers use the public Request methods, which store callbacks under an id. Update
 * drains the library entry queue in batches and builds queued item contents a few per frame.
 * Response handlers look up the pending request by its id, register the resulting resource and
 * invoke the callbacks collected for it. Awake creates every collection, so requests must come
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Themes;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[AddComponentMenu("LORREDOR/Displayer/Managers/Asset manager")]
public class AssetManager : MonoBehaviour
{
    /// <summary>
    /// One pending download for a texture id. Later requests for the same id add their delegates to
    /// onAvailableCallback instead of downloading again. The number of combined delegates becomes
    /// the reference count of the registered resource. ExtractContour can be raised by a later
    /// request, but compress keeps the value from the first request.
    /// </summary>
    private class TextureRequest
    {
        public Action<Texture2DResource, string> onAvailableCallback;
        public readonly bool                     compress;
        public bool                              ExtractContour { get; set; }

        public TextureRequest(Action<Texture2DResource, string> onAvailableCallback, bool compress, bool extractContour)
        {
            this.onAvailableCallback = onAvailableCallback;
            this.compress            = compress;
            this.ExtractContour      = extractContour;
        }
    }

    /// <summary>
    /// A RequestBayThemes call made while another theme request is running. OnBayThemesAvailable
    /// replays these in first-in, first-out order.
    /// </summary>
    private class BayThemesToRequest
    {
        public List<string> bayThemesIds;
        public Action       onAvailableCallback;

        public BayThemesToRequest(List<string> bayThemesIds, Action onAvailableCallback)
        {
            this.bayThemesIds       = bayThemesIds;
            this.onAvailableCallback = onAvailableCallback;
        }
    }

    /// <summary>
    /// When set, Start instantiates this object and registers it under the id "-1", which is the
    /// key GetDefaultBayTheme reads.
    /// </summary>
    public GameObject m_g2dDefaultThemeObject; // In this case, if m_g2dDefaultThemeObject is not null, this theme will be the default theme
    public GameObject   m_g2dTemplate;
    /// <summary>
    /// Hidden, inactive master copy built by PrepareInstance on the first GetG2DTemplate call. Each
    /// later call clones it rather than the prefab.
    /// </summary>
    GameObject          m_g2dTemplate_instance = null;
    public GameObject   m_cube;
    /// <summary>
    /// Hidden, inactive master copy of m_cube, built lazily by GetCube and cloned on every call.
    /// </summary>
    GameObject          m_cube_instance = null;
    public GameObject   m_sphere;
    public Texture2D    m_defaultTexture;
    public Texture2D    m_transparentTexture;
    /// <summary>
    /// Mirrors m_loadedAssetBundles.Count after each new registration, for display in the
    /// inspector.
    /// </summary>
    public int          m_registeredAssetBundlesCount;
    /// <summary>
    /// Always recomputed as the LD cache count plus the HD cache count, whenever either cache gains
    /// or loses an entry.
    /// </summary>
    public int          m_registeredTexturesCount;
    /// <summary>
    /// Upper bound on the queued items that Update instantiates in a single frame.
    /// </summary>
    public int m_maxLoadedItemsAtOncePerFrame = 5;

    public List<GameObject> m_internalPrefabs = new List<GameObject>();
    /// <summary>
    /// Master copies of internal prefabs, keyed by prefab name and filled lazily by
    /// GetInternalPrefab.
    /// </summary>
    private Dictionary<string, GameObject> m_internalPrefabsInstances = new Dictionary<string, GameObject>();

    /// <summary>
    /// Set by the first Awake and returned by GetInstance.
    /// </summary>
    private static AssetManager m_instance;

    //MAIN ASSET BUNDLES LIST
    private Dictionary<string, AssetBundleResource> m_loadedAssetBundles;

    //MAIN TEXTURES LISTS
    private Dictionary<string, TextureRequest> m_requestedTextures;
    /// <summary>
    /// Low-definition textures by id. The same id can also be present in m_loadedHDTextures as a
    /// separate resource.
    /// </summary>
    private Dictionary<string, Texture2DResource>  m_loadedTextures;
    /// <summary>
    /// High-definition textures by id, kept separate from the LD cache so each resolution has its
    /// own reference count.
    /// </summary>
    private Dictionary<string, Texture2DResource>  m_loadedHDTextures;

    //ITEMS TO LOAD
    private Queue<KeyValuePair<string,string>> m_requestedLibraryEntries;
    /// <summary>
    /// Largest length the request queue has reached. RequestLibEntry only raises it, and
    /// LibraryEntriesLoadingProgress uses it as its denominator.
    /// </summary>
    private int m_requestedLibraryEntriesMaxCount;
    /// <summary>
    /// Running total of catalog items received. OnCatalogItemsReceived increases it by the count of
    /// each response.
    /// </summary>
    private int m_receivedLibraryEntriesCount;
    /// <summary>
    /// The batch being gathered. Each pair holds a library entry id and its composite root id,
    /// which may be null.
    /// </summary>
    private List<KeyValuePair<string,string>> m_requestedLibraryEntriesToProcess;
    /// <summary>
    /// Waiting callbacks per library entry id. An entry here means a request is pending, so
    /// RequestLibEntry combines further callbacks instead of enqueuing the id again.
    /// </summary>
    private Dictionary<string, Action<LibEntry>> m_onLibEntryAvailableCallbacks;
    /// <summary>
    /// Seconds spent with an empty queue and a partial batch waiting. Update flushes that batch
    /// once this exceeds 2.
    /// </summary>
    private float m_lastRequestedLibEntriesElapsedTime = 0.0f;

    //BAY THEMES
    private bool                                  m_isRequestingBayThemes;
    /// <summary>
    /// Theme requests that arrived while m_isRequestingBayThemes was true.
    /// </summary>
    private Queue<BayThemesToRequest>             m_bayThemesToRequest;
    /// <summary>
    /// Callback of the theme request currently running. OnBayThemesAvailable invokes it.
    /// </summary>
    private Action                                m_onBayThemesAvailable;
    /// <summary>
    /// Theme entries whose resources are still loading. When the list becomes empty, the current
    /// request completes.
    /// </summary>
    private List<BayThemeEntry>                   m_loadingBayThemesEntries;
    /// <summary>
    /// Loaded themes by id. These are the only ids that GetBayTheme and HasBayTheme find.
    /// </summary>
    private Dictionary<string, BayThemeEntry> m_bayThemeEntries;

    //ITEM CONTENTS
    private Queue<DummyLibItem>                    m_itemsToLoad;
    /// <summary>
    /// One completion callback per queued item. RequestLoadItemContent rejects an item that is
    /// already in the queue.
    /// </summary>
    private Dictionary<DummyLibItem, Action> m_onItemLoadedCallbacks;
    private GraphicsManager                        m_graphicsManager;
    /// <summary>
    /// Count of items processed by Update, shown only in the OnGUI overlay.
    /// </summary>
    private int                                    m_loadedItemCount;

    private INetwork _network;

    private ElementFilterFactory<ICatalogItemFilter> _catalogFilterFactory;
    private ICompositeSourceRequester                _compositeSourceRequester;
    private IElementListRequester<ICatalogItem, ICatalogItemFilter>      _itemListRequester;
    private IItemTypes                               _itemTypes;

    private IImageToMeshExtruder _imageToMeshExtruder;
    private ContourExtractorFactory _contourFactory;
    private IContourCropper _contourCropper;
    private IGraphicUtils _graphicUtils;
    /// <summary>
    /// Resolved on first access to Value, so session info is not needed at injection time.
    /// </summary>
    private LazyInject<ISessionInfo> _sessionInfo;

    /// <summary>
    /// Zenject calls this injection method to hand over all collaborators. It only stores them, so
    /// no dependency is used before the first request arrives.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(INetwork network,
        ElementFilterFactory<ICatalogItemFilter> catalogItemFilterFactory,
        IElementListRequester<ICatalogItem, ICatalogItemFilter> itemListRequester,
        ICompositeSourceRequester compositeSourceRequester,
        IItemTypes itemTypes,
        IImageToMeshExtruder imageToMeshExtruder,
        ContourExtractorFactory contourFactory,
        IContourCropper contourCropper,
        LazyInject<ISessionInfo> sessionInfo,
        IGraphicUtils graphicUtils)
    {
        _network = network;
        _catalogFilterFactory = catalogItemFilterFactory;
        _itemListRequester = itemListRequester;
        _compositeSourceRequester = compositeSourceRequester;
        _itemTypes = itemTypes;
        _sessionInfo = sessionInfo;
        _imageToMeshExtruder = imageToMeshExtruder;
        _contourFactory = contourFactory;
        _contourCropper = contourCropper;
        _graphicUtils = graphicUtils;
    }


    /// <summary>
    /// Batch size for library entry queries, computed on first read and then cached. It is 32 when
    /// a GuidelineManager instance exists and 64 otherwise. A stored 0 means it has not been
    /// computed yet.
    /// </summary>
    public int MaxLibraryEntriesProcessedSimultaneously
    {
        get
        {
            if (_maxLibraryEntriesProcessedSimultaneously == 0)
            {
                if (GuidelineManager.GetInstance() != null)
                {
                    _maxLibraryEntriesProcessedSimultaneously = 32;
                }
                else
                {
                    _maxLibraryEntriesProcessedSimultaneously = 64;
                }
            }

            return _maxLibraryEntriesProcessedSimultaneously;
        }
    }

    public static AssetManager GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// The first instance becomes the singleton and builds all queues and caches. A later instance
    /// logs an error and destroys only its own component, leaving the registered instance
    /// untouched.
    /// </summary>
    public void Awake()
    {
        // AssetManager is a singleton
        if (m_instance != null)
        {
            Logger.LogError("Asset manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        Logger.Log("Asset manager initialized\n", Logger.DebugMask.GuidelineInit);

        //Init object lists
        m_loadedAssetBundles     = new Dictionary<string, AssetBundleResource>();
        m_requestedTextures      = new Dictionary<string, TextureRequest>();
        m_loadedTextures      = new Dictionary<string, Texture2DResource>();
        m_loadedHDTextures = new Dictionary<string, Texture2DResource>();
        m_requestedLibraryEntries = new Queue<KeyValuePair<string,string>>();
        m_requestedLibraryEntriesToProcess = new List<KeyValuePair<string,string>>();
        m_onLibEntryAvailableCallbacks = new Dictionary<string, Action<LibEntry>>();
        m_bayThemesToRequest = new Queue<BayThemesToRequest>();
        m_loadingBayThemesEntries = new List<BayThemeEntry>();
        m_bayThemeEntries = new Dictionary<string, BayThemeEntry>();
        m_itemsToLoad = new Queue<DummyLibItem>();
        m_onItemLoadedCallbacks = new Dictionary<DummyLibItem, Action>();
    }

    /// <summary>
    /// Reads the GraphicsManager instance, which Awake cannot do because other managers may not
    /// have registered yet, and optionally registers the inspector-assigned default theme.
    /// </summary>
    public void Start()
    {
        m_graphicsManager = GraphicsManager.GetInstance();

        // Allow to init the manager with default theme
        if (m_g2dDefaultThemeObject != null)
        {
            // The default entry has an empty url and uuid and is never loaded through
            // LoadResources. Its template object is set directly from the instantiated prefab.
            BayThemeEntry defaultBayThemeEntry = new BayThemeEntry("-1", string.Empty, string.Empty, -1);
            defaultBayThemeEntry.SetThemeTemplateObject(Instantiate(m_g2dDefaultThemeObject) as GameObject);
            m_bayThemeEntries.Add("-1", defaultBayThemeEntry);
        }
    }

    public event Action OnResourceLoaded;

    /// <summary>
    /// Fixed suffix that OnBayThemesVOAvailable appends, after "/style", to each theme base url to
    /// form the bundle path.
    /// </summary>
    public string GetAssetSuffix()
    {
        return "_unity5-4.assetbundle";
    }

    /// <summary>
    /// Clones a prefab into a hidden, inactive master. Every distinct shared material becomes its
    /// own copy, with the standard shader applied when StandardMaterialUtils asks for it. Clones
    /// made from the master therefore share these copies rather than the prefab's original
    /// materials.
    /// </summary>
    GameObject PrepareInstance(GameObject go)
    {
        GameObject instance = Instantiate(go) as GameObject;
        instance.hideFlags = HideFlags.HideInHierarchy;

        // We need to replace the material shaders by symlinked shaders
        MeshRenderer[] mesh_renderers = instance.GetComponentsInChildren<MeshRenderer>();

        // Build a dico to handle duplicated materials
        Dictionary<Material, Material> dico = new Dictionary<Material, Material>();
        // The first pass maps each distinct material to one copy. A material used by several
        // renderers or slots thus still ends up shared by all of them after replacement.
        foreach (MeshRenderer mesh_renderer in mesh_renderers)
        {
            Material[] materials = mesh_renderer.sharedMaterials;
            foreach (Material material in materials)
            {
                if (!dico.ContainsKey(material))
                {
                    dico[material] = Instantiate(material) as Material;
                    if (StandardMaterialUtils.useStandardShaders)
                    {
                        StandardMaterialUtils.SetStandardShader(dico[material]);
                    }
                }
            }
        }

        // Iterate over materials, changing if necessary
        foreach (MeshRenderer mesh_renderer in mesh_renderers)
        {
            // Writing into the local array alone does not change the renderer. The array is
            // assigned back below for the replacement to take effect.
            Material[] materials = mesh_renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = dico[materials[i]];
            }

            mesh_renderer.sharedMaterials = materials;
        }

        // Left inactive so the master neither renders nor runs its components. Callers get active
        // clones.
        instance.SetActive(false);
        return instance;
    }

    /// <summary>
    /// The first call prepares the master copy. Every call returns a new active clone that the
    /// caller owns and must destroy.
    /// </summary>
    public GameObject GetCube()
    {
        if (m_cube_instance == null)
        {
            m_cube_instance = PrepareInstance(m_cube);
        }

        // Return a copy
        GameObject root          = Instantiate(m_cube_instance) as GameObject;
        root.SetActive(true);
        return root;
    }

    public GameObject GetG2DTemplate()
    {
        if (m_g2dTemplate_instance == null)
        {
            m_g2dTemplate_instance = PrepareInstance(m_g2dTemplate);
        }

        // Return a copy
        GameObject root          = Instantiate(m_g2dTemplate_instance) as GameObject;
        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// Finds the first entry of m_internalPrefabs whose name matches exactly, logging and returning
    /// null when none does. The prepared master is cached by name, and each call returns a fresh
    /// active clone.
    /// </summary>
    public GameObject GetInternalPrefab(string name)
    {
        GameObject prefab = null;
        foreach (GameObject internalPrefab in m_internalPrefabs)
        {
            if(internalPrefab.name.Equals(name))
            {
                prefab = internalPrefab;
                break;
            }
        }

        if(prefab == null)
        {
            Debug.LogError(name + " is not listed in the AssetManager's internal prefabs!");
            return null;
        }

        GameObject instance;
        if(!m_internalPrefabsInstances.TryGetValue(prefab.name, out instance))
        {
            instance = PrepareInstance(prefab);
            m_internalPrefabsInstances.Add(prefab.name, instance);
        }

        GameObject go = Instantiate(instance) as GameObject;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Runs two throttled pipelines each frame. For library entries, it moves queued ids into the
    /// batch up to MaxLibraryEntriesProcessedSimultaneously and sends only a full batch. A leftover
    /// partial batch goes out after waiting more than 2 seconds with an empty queue. Example with a
    /// limit of 64: 70 requests send 64 in the first frame, and the remaining 6 join the batch next
    /// frame and go out about 2 seconds later.
    /// </summary>
    public void Update()
    {
        if (m_requestedLibraryEntries.Count > 0)
        {
            while (m_requestedLibraryEntriesToProcess.Count < MaxLibraryEntriesProcessedSimultaneously && m_requestedLibraryEntries.Count > 0)
            {
                m_requestedLibraryEntriesToProcess.Add(m_requestedLibraryEntries.Dequeue());
            }

            // The while loop above never lets the batch exceed the limit, so equality means the
            // batch is full.
            if (m_requestedLibraryEntriesToProcess.Count == MaxLibraryEntriesProcessedSimultaneously)
            {
                ProcessRequestedLibEntries();
                if (m_requestedLibraryEntries.Count == 0)
                {
                    m_lastRequestedLibEntriesElapsedTime = 0;
                }
            }
        }
        else if (m_requestedLibraryEntriesToProcess.Count > 0)
        {
            // This branch runs only when the queue is empty, so the timer measures how long a
            // partial batch has waited for more requests.
            m_lastRequestedLibEntriesElapsedTime += Time.deltaTime;
            if (m_lastRequestedLibEntriesElapsedTime > 2.0f)
            {
                ProcessRequestedLibEntries();
            }
        }


        if (m_itemsToLoad.Count > 0)
        {
            // Each item is instantiated, rescaled and then has its completion callback invoked, at
            // most m_maxLoadedItemsAtOncePerFrame items per frame.
            for (int i = 0; m_itemsToLoad.Count > 0 && i < this.m_maxLoadedItemsAtOncePerFrame; i++)
            {
                DummyLibItem item = m_itemsToLoad.Dequeue();
                InstantiateVisualRepresentation(item);
                ApplySerializedScale(item);
                OnItemContentLoaded(item);
                m_loadedItemCount++;
            }
        }
    }

    /// <summary>
    /// Debug overlay drawn only while a ScreenshoterManager exists. It shows a 700-pixel-wide box
    /// at the right edge, 60 pixels from the top, with queue and load counts.
    /// </summary>
    void OnGUI()
    {
        if (ScreenshoterManager.GetInstance() != null)
        {
            GUI.Box(new Rect(Screen.width - 700, 60, 700, 25), string.Empty);
            GUILayout.BeginArea(new Rect(Screen.width - 680, 60, 680, 25));
            GUILayout.BeginHorizontal();

            GUILayout.Label("[AssetManager items to load: " + m_itemsToLoad.Count.ToString()
            + "  full count : "
            + m_loadedItemCount.ToString()
            + "]  [SceneManager loaded item count: "
            + SceneManager.GetInstance().LoadedItemFullCount.ToString()
            + "]  time: " + Time.timeSinceLevelLoad.ToString());

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }

    private int _maxLibraryEntriesProcessedSimultaneously;

    /// <summary>
    /// Received items divided by the peak queue length. For example, 32 received against a peak of
    /// 64 gives 0.5. It is 0 before any request has been queued.
    /// </summary>
    public float LibraryEntriesLoadingProgress
    {
        get
        {
            if (m_requestedLibraryEntriesMaxCount > 0)
            {
                return m_receivedLibraryEntriesCount / (float) m_requestedLibraryEntriesMaxCount;
            }

            return 0;
        }
    }


    /// <summary>
    /// Returns null, after logging an error, for a null id or an id not yet loaded. Callers can
    /// check HasBayTheme first to avoid the log.
    /// </summary>
    public BayThemeEntry GetBayTheme(string themeId)
    {
        BayThemeEntry entry = null;
        if (themeId == null || !m_bayThemeEntries.TryGetValue(themeId, out entry))
        {
            Logger.LogError("Unable to find bay theme entry with id : " + themeId + "\n");
        }
        return entry;
    }

    /// <summary>
    /// Resolves only when Start registered the inspector default theme under "-1".
    /// </summary>
    public BayThemeEntry GetDefaultBayTheme()
    {
        return GetBayTheme("-1");
    }

    public bool HasBayTheme(string themeId)
    {
        return themeId != null && m_bayThemeEntries.ContainsKey(themeId);
    }

    /// <summary>
    /// Handles the services response. A null array completes the request at once. Otherwise it
    /// builds an entry for each theme that is neither loaded nor already loading, using the url
    /// base plus "/style" plus GetAssetSuffix(), and starts loading each one. Completion arrives
    /// through OnBayThemeEntryResourcesLoaded. If nothing needs loading, it completes immediately.
    /// </summary>
    public void OnBayThemesVOAvailable(VO_VisualElementTheme[] voVisualElementThemes)
    {
        if (voVisualElementThemes == null)
        {
            OnBayThemesAvailable();
            return;
        }

        // Entries are added to this list as the loop runs. A theme id repeated in the array is
        // therefore caught by IsBayThemeEntryLoading on its second occurrence.
        m_loadingBayThemesEntries.Clear();
        for (int i = 0; i < voVisualElementThemes.Length; i++)
        {
            VO_VisualElementTheme themeVO = voVisualElementThemes[i];
            if (themeVO.id != null && !m_bayThemeEntries.ContainsKey(themeVO.id) && !IsBayThemeEntryLoading(themeVO.id))
            {
                string assetSuffix = GetAssetSuffix();
                BayThemeEntry newEntry = new BayThemeEntry(themeVO.id, themeVO.url + "/style" + assetSuffix, themeVO.uuid, themeVO.modificationDate);
                m_loadingBayThemesEntries.Add(newEntry);
            }
        }

        if (m_loadingBayThemesEntries.Count > 0)
        {
            for (int i = 0; i < m_loadingBayThemesEntries.Count; i++)
            {
                m_loadingBayThemesEntries[i].LoadResources(OnBayThemeEntryResourcesLoaded);
            }
        }
        else
        {
            OnBayThemesAvailable();
        }
    }

    private bool IsBayThemeEntryLoading(string id)
    {
        for (int i = 0; i < m_loadingBayThemesEntries.Count; i++)
        {
            if (m_loadingBayThemesEntries[i].Id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called once per loading entry. It moves the entry from the loading list into
    /// m_bayThemeEntries, and the entry that empties the list completes the whole request.
    /// </summary>
    private void OnBayThemeEntryResourcesLoaded(VisualElementThemeEntry visualElementThemeEntry)
    {
        BayThemeEntry entry = (BayThemeEntry)visualElementThemeEntry;
        if (entry != null && entry.Id != null)
        {
            if (m_loadingBayThemesEntries.Contains(entry))
            {
                m_bayThemeEntries.Add(entry.Id, entry);
                m_loadingBayThemesEntries.Remove(entry);

                if (m_loadingBayThemesEntries.Count == 0)
                {
                    OnBayThemesAvailable();
                }
            }
            else
            {
                Logger.LogError("Bay theme entry is not in loading list!\n");
            }
        }
        else
        {
            Logger.LogError("Invalid bay theme entry!\n");
        }
    }

    /// <summary>
    /// Clears the busy flag, invokes the current request's callback and then starts the oldest
    /// queued request, if any. Requests thus run one at a time in arrival order.
    /// </summary>
    private void OnBayThemesAvailable()
    {
        m_isRequestingBayThemes = false;
        m_onBayThemesAvailable();

        if (m_bayThemesToRequest.Count > 0)
        {
            BayThemesToRequest bayThemesToRequest = m_bayThemesToRequest.Dequeue();
            RequestBayThemesInternal(bayThemesToRequest.bayThemesIds, bayThemesToRequest.onAvailableCallback);
        }
    }

    /// <summary>
    /// Keeps only non-null ids that are not loaded yet and stores the callback. When every id is
    /// already known, it completes synchronously without a service call.
    /// </summary>
    private void RequestBayThemesInternal(List<string> bayThemesIds, Action onBayThemesAvailable)
    {
        List<string> bayThemesIdsToRequest = new List<string>();
        for (int i = 0; i < bayThemesIds.Count; i++)
        {
            string themeId = bayThemesIds[i];
            if (themeId != null && !m_bayThemeEntries.ContainsKey(themeId))
            {
                bayThemesIdsToRequest.Add(themeId);
            }
        }

        m_onBayThemesAvailable = onBayThemesAvailable;
        if (bayThemesIdsToRequest.Count > 0)
        {
            m_isRequestingBayThemes = true;
            ServicesManager.GetInstance().GetVisualElementThemes(bayThemesIdsToRequest, OnBayThemesVOAvailable);
        }
        else
        {
            OnBayThemesAvailable();
        }
    }

    /// <summary>
    /// While a request is running, the call is queued with its own callback rather than overwriting
    /// m_onBayThemesAvailable.
    /// </summary>
    public void RequestBayThemes(List<string> bayThemesIds, Action onBayThemesAvailable)
    {
        if (m_isRequestingBayThemes)
        {
            m_bayThemesToRequest.Enqueue(new BayThemesToRequest(bayThemesIds, onBayThemesAvailable));
        }
        else
        {
            RequestBayThemesInternal(bayThemesIds, onBayThemesAvailable);
        }
    }

    /// <summary>
    /// An exception thrown by the requester is logged and turned into a null source, so a non-null
    /// callback still gets an answer.
    /// </summary>
    public void RequestItemCompositeSource(string itemId, string itemCompositeSourceUrl, Action<string> onSourceAvailable)
    {
        try
        {
            _compositeSourceRequester.Request(itemId, itemCompositeSourceUrl, onSourceAvailable);
        }
        catch(Exception e)
        {
            Logger.LogError("Error while requesting source for composite " + itemId + "\n" + e.Message);
            if(onSourceAvailable != null)
            {
                onSourceAvailable(null);
            }
        }
    }


    /// <summary>
    /// Returns a cached texture from the cache that UseHDTexture currently selects, adding a
    /// reference on a hit. A miss returns null and does not start a download.
    /// </summary>
    public Texture2DResource GetTexture(string textureId)
    {
        if (UseHDTexture())
        {
            return GetHDTexture(textureId);
        }
        else
        {
            return GetLDTexture(textureId);
        }
    }

    /// <summary>
    /// A hit adds a reference that the caller releases with RemoveReferenceOnLDTexture. A null or
    /// empty id returns null.
    /// </summary>
    public Texture2DResource GetLDTexture(string textureId)
    {
        if (string.IsNullOrEmpty(textureId))
        {
            return null;
        }

        Texture2DResource result;
        if (m_loadedTextures.TryGetValue(textureId, out result))
        {
            result.AddReference();
            return result;
        }

        return null;
    }


    public Texture2DResource GetHDTexture(string textureId)
    {
        if (string.IsNullOrEmpty(textureId))
        { 
            return null;
        }

        Texture2DResource result;
        if (m_loadedHDTextures.TryGetValue(textureId, out result))
        {
            result.AddReference();
            return result;
        }

        return null;
    }

    /// <summary>
    /// Picks the cache by the current HD setting. It therefore pairs with GetTexture only while
    /// that setting has not changed in between.
    /// </summary>
    public void RemoveReferenceOnTexture(string textureId)
    {
        if (UseHDTexture())
        {
            RemoveReferenceOnHDTexture(textureId);
        }
        else
        {
            RemoveReferenceOnLDTexture(textureId);
        }
    }

    /// <summary>
    /// Drops one reference. When the count reaches zero, the entry leaves the LD cache and the
    /// combined texture count is refreshed. An unknown id only logs a warning.
    /// </summary>
    public void RemoveReferenceOnLDTexture(string textureId)
    {
        Texture2DResource resource;
        if (!string.IsNullOrEmpty(textureId) && m_loadedTextures.TryGetValue(textureId, out resource))
        {
            resource.RemoveReference();
            if (resource.GetReferencesCount() == 0)
            {
                m_loadedTextures.Remove(textureId);
                m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
            }
        }
        else
        {
            Logger.LogWarning("Unable to destroy 2d texture resource : " + textureId + " as it does not exist!\n");
        }
    }

    /// <summary>
    /// Same as the LD variant but against the HD cache, and an unknown id is logged as an error.
    /// </summary>
    public void RemoveReferenceOnHDTexture(string textureId)
    {
        Texture2DResource resource;
        if (!string.IsNullOrEmpty(textureId) && m_loadedHDTextures.TryGetValue(textureId, out resource))
        {
            resource.RemoveReference();
            if (resource.GetReferencesCount() == 0)
            {
                m_loadedHDTextures.Remove(textureId);
                m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
            }
        }
        else
        {
            Logger.LogError("Unable to destroy 2d texture resource : " + textureId + " as it does not exist!\n");
        }
    }

    /// <summary>
    /// A null asset answers the callback with (null, null). Otherwise the current HD setting
    /// chooses the HidefURL or LodefURL download.
    /// </summary>
    public void RequestTexture(IImageAsset texture, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress, bool extractContour)
    {
        // Check texture request infos availables
        if (texture == null)
        {
            Logger.LogError("Texture request info are null : can't request texture");
            if (onTextureAvailableCallback != null)
            {
                onTextureAvailableCallback(null, null);
            }
            return;
        }

        if (UseHDTexture())
        {
            RequestHDTexture(texture.Id, texture.HidefURL, onTextureAvailableCallback, compress, extractContour);
        }
        else
        {
            RequestLDTexture(texture.Id, texture.LodefURL, onTextureAvailableCallback, compress, extractContour);
        }
    }

    /// <summary>
    /// Appends "&amp;textureId=" and the id to the URL so OnLDTextureReceived can recover the id
    /// from the response. The pending map is shared with RequestHDTexture, so a request for an id
    /// already in flight joins that download whatever its resolution. A null or empty id answers
    /// the callback at once with (null, null).
    /// </summary>
    public void RequestLDTexture(string textureId, string textureURL, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress, bool extractContour)
    {
        if (string.IsNullOrEmpty(textureId))
        {
            if (onTextureAvailableCallback != null)
            {
                onTextureAvailableCallback(null,null);
            }
            return;
        }
        else if (!m_requestedTextures.ContainsKey(textureId))
        {
            _network.SendRequestAsync(textureURL + "&textureId=" + textureId, OnLDTextureReceived, Priority.HIGH);
            m_requestedTextures.Add(textureId, new TextureRequest(onTextureAvailableCallback, compress, extractContour));
        }
        else 
        {
            // A joining request can only turn contour extraction on. The compress flag stays as
            // the first request set it.
            if (extractContour && !m_requestedTextures[textureId].ExtractContour)
            {
                m_requestedTextures[textureId].ExtractContour = true;
            }
            m_requestedTextures[textureId].onAvailableCallback += onTextureAvailableCallback;
        }
    }

    /// <summary>
    /// Mirrors RequestLDTexture, with OnHDTextureReceived as the response handler.
    /// </summary>
    public void RequestHDTexture(string textureId, string textureURL, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress, bool extractContour)
    {
        if (string.IsNullOrEmpty(textureId))
        {
            if (onTextureAvailableCallback != null)
            {
                onTextureAvailableCallback(null,null);
            }
        }
        else if (!m_requestedTextures.ContainsKey(textureId))
        {
            _network.SendRequestAsync(textureURL + "&textureId=" + textureId, OnHDTextureReceived, Priority.HIGH);
            m_requestedTextures.Add(textureId, new TextureRequest(onTextureAvailableCallback, compress, extractContour));
        }
        else 
        {
            if (extractContour && !m_requestedTextures[textureId].ExtractContour)
            {
                m_requestedTextures[textureId].ExtractContour = true;
            }
            m_requestedTextures[textureId].onAvailableCallback += onTextureAvailableCallback;
        }
    }

    /// <summary>
    /// Recovers the id from the text after the last "&amp;textureId=", which is 11 characters long.
    /// For example, "...&amp;textureId=42" gives "42". It then takes the pending request, picks the
    /// downloaded or default texture, optionally samples, compresses and extracts a contour, and
    /// registers the result. Finally it invokes all combined callbacks with the resource and URL.
    /// </summary>
    private void OnLDTextureReceived(IHttpResponse response)
    {
        string url = response.RequestURI;

        int startIndex = url.LastIndexOf("&textureId=");
        string textureId = null;
        Texture2D texture = m_defaultTexture;
        if (startIndex != -1)
        {
            textureId = url.Substring(startIndex+11);
        }

        if (string.IsNullOrEmpty(textureId))
        {
            Logger.LogError("Unable to find texture id in URL!\n");
            return;
        }

        TextureRequest textureRequest = null;
        // A response with no pending request is logged and ignored, so nothing is registered for
        // it.
        if (!m_requestedTextures.TryGetValue(textureId, out textureRequest))
        {
            Logger.LogError("Unable to find requested texture available callback!\n");
            return;
        }

        // Removed before the callbacks run, so a callback that requests the same id starts a new
        // download instead of joining this finished one.
        m_requestedTextures.Remove(textureId);

        if (response.StatusDone)
        {
            texture = response.Texture;
        }
        else
        {
            Logger.LogError("Error downloading texture : " + url + "\n");
        }

        // Operator precedence groups this as: null, or a ScreenshoterManager exists and the
        // texture is unnamed and 8 by 8. Either case falls back to m_defaultTexture.
        if(texture == null || ScreenshoterManager.GetInstance() != null && (texture.name.Length == 0 && texture.width == 8 && texture.height == 8))
        {
            Logger.LogError("Error downloading texture : " + url + " replacing by default texture\n");
            texture = m_defaultTexture;
        }

        texture.wrapMode = TextureWrapMode.Clamp;
        Color mean = Color.white;
        // Averages four pixels at one third and two thirds of each axis before compressing. For a
        // 300 by 300 texture, the samples are at (100,100), (200,100), (200,200) and (100,200).
        // Apply(false, true) then makes the texture unreadable, so contour extraction below goes
        // through GetContour's readable copy.
        if (textureRequest.compress && texture != m_defaultTexture)
        {
            int width = texture.width / 3;
            int width2 = 2 * texture.width / 3;
            int height = texture.height / 3;
            int height2 = 2 * texture.height / 3;
            mean = 0.25f * (texture.GetPixel(width,height) + texture.GetPixel(width2,height) + texture.GetPixel(width2,height2) + texture.GetPixel(width,height2));

            texture.Compress(true);
            texture.Apply(false, true);
        }


        List<Vector2> textureContour = null;
        // Contour extraction failures are logged and leave the contour null, so the texture still
        // registers and the callbacks still fire.
        if(textureRequest.ExtractContour && texture != m_defaultTexture)
        {
            try
            {
                textureContour = GetContour(texture);
            }
            catch (Exception e)
            {
                Logger.LogError("Couldn't get contour from texture " + textureId + "\n" + e);
            }
        }

        // One reference per combined callback. Three requests for the same id give 3.
        int refCount = textureRequest.onAvailableCallback.GetInvocationList().Length;
        // The fallback texture is registered with destroyable set to false, while downloaded
        // textures get true.
        Texture2DResource resource = RegisterTexture(textureId, texture, mean, textureContour, refCount, texture != m_defaultTexture);
        textureRequest.onAvailableCallback(resource, url);
    }

    /// <summary>
    /// Same pipeline as OnLDTextureReceived, but it registers into the HD cache, and a URL without
    /// the id marker is rejected before the id is checked.
    /// </summary>
    private void OnHDTextureReceived(IHttpResponse response)
    {
        string url = response.RequestURI;

        int startIndex = url.LastIndexOf("&textureId=");
        string textureId = null;
        Texture2D texture = m_defaultTexture;
        if (startIndex != -1)
        {
            textureId = url.Substring(startIndex+11);
        }
        else
        {
            Logger.LogError("Unable to find texture id in URL!\n");
            return;
        }

        TextureRequest textureRequest = null;
        if (!m_requestedTextures.TryGetValue(textureId, out textureRequest))
        {
            Logger.LogError("Unable to find requested texture available callback!\n");
            return;
        }

        m_requestedTextures.Remove(textureId);

        if (response.StatusDone)
        {
            texture = response.Texture;
        }
        else
        {
            Logger.LogError("Error downloading texture : " + url + "\n");
        }

        if(texture == null || ScreenshoterManager.GetInstance() != null && (texture.name.Length == 0 && texture.width == 8 && texture.height == 8))
        {
            Logger.LogError("Error downloading texture : " + url + " replacing by default texture\n");
            texture = m_defaultTexture;
        }

        texture.wrapMode = TextureWrapMode.Clamp;
        Color mean = Color.white;
        if (textureRequest.compress && texture != m_defaultTexture)
        {
            int width = texture.width / 3;
            int width2 = 2 * texture.width / 3;
            int height = texture.height / 3;
            int height2 = 2 * texture.height / 3;
            mean = 0.25f * (texture.GetPixel(width,height) + texture.GetPixel(width2,height) + texture.GetPixel(width2,height2) + texture.GetPixel(width,height2));

            texture.Compress(true);
            texture.Apply(false, true);
        }

        List<Vector2> textureContour = null;
        if(textureRequest.ExtractContour && texture != m_defaultTexture)
        {
            try
            {
                textureContour = GetContour(texture);
            }
            catch (Exception e)
            {
                Logger.LogError("Couldn't get contour from texture " + textureId + "\n" + e);
            }
        }

        int refCount = textureRequest.onAvailableCallback.GetInvocationList().Length;
        Texture2DResource resource = RegisterHDTexture(textureId, texture, mean, textureContour, refCount, texture != m_defaultTexture);
        textureRequest.onAvailableCallback(resource, url);
    }

    /// <summary>
    /// Creates a resource and adds referencesCount - 1 references to it, so 3 callbacks add 2. Any
    /// initial count comes from the Texture2DResource constructor. An id already cached is logged,
    /// and the existing resource is returned without adding references.
    /// </summary>
    private Texture2DResource RegisterTexture(string textureId, Texture2D texture, Color meanColor, List<Vector2> contour, int referencesCount, bool destroyable)
    {
        if (string.IsNullOrEmpty(textureId))
        {
            return null;
        }

        Texture2DResource resource;
        if (!m_loadedTextures.ContainsKey(textureId))
        {
            resource = new Texture2DResource(texture, meanColor, destroyable, contour);
            for (int i = 0; i < referencesCount-1; i++)
            {
                resource.AddReference();
            }
            m_loadedTextures.Add(textureId, resource);
            m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
            return resource;
        }
        else
        {
            Logger.LogError("Texture " + textureId + " is already registered!");
            m_loadedTextures.TryGetValue(textureId, out resource);
            return resource;
        }
    }

    /// <summary>
    /// HD counterpart of RegisterTexture. A null or empty id falls into the else branch and returns
    /// null from the lookup.
    /// </summary>
    private Texture2DResource RegisterHDTexture(string textureId, Texture2D texture, Color meanColor, List<Vector2> contour, int referencesCount, bool destroyable)
    {
        if (!string.IsNullOrEmpty(textureId) && !m_loadedHDTextures.ContainsKey(textureId))
        {
            Texture2DResource resource = new Texture2DResource(texture, meanColor, destroyable, contour);
            for (int i = 0; i < referencesCount-1; i++)
            {
                resource.AddReference();
            }
            m_loadedHDTextures.Add(textureId, resource);
            m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
            return resource;
        }
        else
        {
            Logger.LogError("HD Texture " + textureId + " is already registered!");
            Texture2DResource resource;
            m_loadedHDTextures.TryGetValue(textureId, out resource);
            return resource;
        }
    }

    /// <summary>
    /// On a hit, adds a reference to the cached bundle and returns it. A miss returns null.
    /// </summary>
    public AssetBundle TryGetAssetBundleByChecksum(string checksum)
    {
        AssetBundleResource assetbundle;
        m_loadedAssetBundles.TryGetValue(checksum, out assetbundle);
        if (assetbundle != null)
        {
            assetbundle.AddReference();
            return assetbundle.assetBundle;
        }
        return null;
    }

    /// <summary>
    /// Unloads each cached bundle with Unload(false), which keeps objects already loaded from it,
    /// and empties the cache regardless of reference counts. m_registeredAssetBundlesCount is not
    /// updated here.
    /// </summary>
    public void UnloadAllRegisteredAssetBundles()
    {
        if (m_loadedAssetBundles != null && m_loadedAssetBundles.Count > 0)
        {
            Logger.Log("Unload " + m_loadedAssetBundles.Count.ToString() + " asset bundles in cache\n");
            foreach (KeyValuePair<string, AssetBundleResource> kvp in m_loadedAssetBundles)
            {
                kvp.Value.assetBundle.Unload(false);
            }
            m_loadedAssetBundles.Clear();
        }
    }

    /// <summary>
    /// Forwards to DataLoadingManager and caches nothing itself.
    /// </summary>
    public void RequestAssetBundle(string model3DId, string assetBundleURL, string assetBundleChecksum, Action<AssetBundle, string> onAssetBundleAvailableCallback)
    {
        DataLoadingManager.Instance.GetAssetBundle(model3DId, assetBundleURL, assetBundleChecksum, onAssetBundleAvailableCallback);
    }
    /// <summary>
    /// For a checksum already cached, adds referencesCount - 1 references to the existing bundle. A
    /// new non-null bundle is wrapped, given the same extra references and cached. A null bundle
    /// with an unknown checksum is only warned about.
    /// </summary>
    public void RegisterAssetBundle(AssetBundle assetBundle, string checksum, int referencesCount)
    {
        AssetBundleResource assetbundle;

        if (m_loadedAssetBundles.ContainsKey(checksum))
        {
            assetbundle = m_loadedAssetBundles[checksum];
            for (int i = 0; i < referencesCount-1; i++)
            {
                assetbundle.AddReference();
            }
        }
        else
        {
            if (assetBundle == null)
            {
                Logger.LogWarning("Warning : AB can't be loaded and is not already loaded, checksum : " + checksum);
                return;
            }

            assetbundle = new AssetBundleResource(assetBundle);
            for (int i = 0; i < referencesCount-1; i++)
            {
                assetbundle.AddReference();
            }
            m_loadedAssetBundles.Add(checksum, assetbundle);
            m_registeredAssetBundlesCount = m_loadedAssetBundles.Count;
        }
    }

    /// <summary>
    /// Sends the current batch either as one query, while a scene is loading or the session is not
    /// V5, or as one query per composite root id. For example, (a, null), (b, C), (c, C) gives one
    /// query for [a] and one for [b, c] with root C. The batch is cleared afterwards in both cases.
    /// </summary>
    void ProcessRequestedLibEntries()
    {
        if (SceneManager.GetInstance().IsLoadingAnyScene || !_sessionInfo.Value.IsV5)
        {
            // We request all the items from the composites in one query
            ProcessRequestedLibEntries(m_requestedLibraryEntriesToProcess.Select(l => l.Key).ToList());
        }
        else
        {
            // We will request all the items from the composites in several queries, one per composite
            // This will avoid over-multiplying one composite's materials 
            foreach (var keyValue in m_requestedLibraryEntriesToProcess.GroupBy(l => l.Value ?? "<null>").ToDictionary(g => g.Key, g => g.ToList()))
            {
                var compositeRootExternalId = keyValue.Key;
                if (compositeRootExternalId == "<null>")
                { 
                    ProcessRequestedLibEntries(keyValue.Value.Select(l => l.Key).ToList());
                }
                else
                {
                    ProcessRequestedLibEntries(keyValue.Value.Select(l => l.Key).ToList(), compositeRootExternalId);
                }
            }
        }
        m_requestedLibraryEntriesToProcess.Clear();
    }

    /// <summary>
    /// Builds one catalog filter for the given ids. The first matching branch below chooses the
    /// scope filter and request type, and the scene and session state are read at send time. Any
    /// exception is logged and treated as every id being unavailable, so their callbacks still
    /// receive null.
    /// </summary>
    void ProcessRequestedLibEntries(List<string> libEntriesToProcess, string compositeRootId = null)
    {
        if (libEntriesToProcess == null || libEntriesToProcess.Count <= 0)
        {
            Logger.LogWarning("No library entry requests to process!");
            return;
        }

        Logger.Log("Request " + libEntriesToProcess.Count.ToString() + " item VO(s) - Time : " + Time.time.ToString() + "\n", Logger.DebugMask.GuidelineLoading);

        try
        {
            Dictionary<ElementFilter.FilterCategory, List<string>> filters = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                {ElementFilter.FilterCategory.ID, libEntriesToProcess},
                {ElementFilter.FilterCategory.IS_ENABLED, new List<string> {"true"}},
                {ElementFilter.FilterCategory.REQUEST_ASSET, new List<string> {"true"}},
                {ElementFilter.FilterCategory.REQUEST_COMPOSITE_SOURCE, new List<string> {"true"}}
            };

            CatalogItemRequestType requestType = CatalogItemRequestType.SEARCH;

            // Outside scene loading, only composites are retrieved. Importing a given composite
            // root below switches this off.
            bool retrieveCompositesOnly = !SceneManager.GetInstance().IsLoadingAnyScene;
            // The branch order sets priority. A guideline import wins over a composite scene load,
            // which wins over a composite root import, followed by the display-project and
            // guideline-context session scopes.
            if (SceneManager.GetInstance().IsImportingGuidelineScene)
            {
                filters.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> {SceneManager.GetInstance().ImportedGuidelineId});
                requestType = CatalogItemRequestType.GUIDELINE_LOAD;
            }
            else if (SceneManager.GetInstance().IsLoadingCompositeScene)
            {
                filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> {_sessionInfo.Value.ElementId});
                requestType = CatalogItemRequestType.COMPOSITE_LOAD;

            }
            else if (!string.IsNullOrEmpty(compositeRootId) && !SceneManager.GetInstance().IsLoadingGuidelineScene)
            {
                retrieveCompositesOnly = false;
                Logger.Log("Importing a composite with id " + compositeRootId);
                filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> {compositeRootId});
                requestType = CatalogItemRequestType.COMPOSITE_LOAD;
            }
            else if (_sessionInfo.Value.Project == Project.DISPLAY && !_sessionInfo.Value.GuidelineContext)
            {
                filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> {_sessionInfo.Value.ElementId});
            }
            else if (_sessionInfo.Value.GuidelineContext)
            {
                if (SceneManager.GetInstance().IsLoadingGuidelineScene)
                {
                    requestType = CatalogItemRequestType.GUIDELINE_LOAD;
                }
                filters.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> {_sessionInfo.Value.ElementId});
            }

            // The request type and the composites-only flag are always sent, as their enum and
            // bool string forms.
            filters.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>{requestType.ToString()});
            filters.Add(ElementFilter.FilterCategory.RETRIEVE_COMPOSITES_ONLY, new List<string>{retrieveCompositesOnly.ToString()});
            // Static variant filters are added only to plain searches, and not for the GALRIRIX
            // project.
            if (requestType == CatalogItemRequestType.SEARCH && _sessionInfo.Value.Project != Project.GALRIRIX)
            {
                filters.Add(ElementFilter.FilterCategory.STATIC_VARIANT, new List<string> {"true"});
                filters.Add(ElementFilter.FilterCategory.STATIC_VARIANT_CHILD, new List<string> {"false"});
            }

            var itemsFilter = _catalogFilterFactory.Create(filters);
            _itemListRequester.Request(itemsFilter, OnCatalogItemsReceived);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not request catalog items.\n" + e.Message);
            OnCatalogItemsReceived(null, libEntriesToProcess);
        }
    }

    /// <summary>
    /// Fails every unavailable id first, then sorts each received item. Items with variant info
    /// build a visual representation. Furniture and fixtures without an asset resolve at once as
    /// entries without one, and those with an asset but no url fail. Composites must have no model,
    /// or pre-V5 no asset, to resolve at once. Any other type needs an asset url. Null items or ids
    /// are skipped with an error.
    /// </summary>
    void OnCatalogItemsReceived(List<ICatalogItem> items, List<string> unavailableItemsId)
    {        
        int resultCount = 0;
        if (items != null)
        {
            resultCount = items.Count;
            m_receivedLibraryEntriesCount += items.Count;
        }
        int unavailableCount = 0;
        if (unavailableItemsId != null)
        {
            unavailableCount = unavailableItemsId.Count;
        }

        Logger.Log("Received " + resultCount.ToString() + " catalog item(s) - Not received " + unavailableCount.ToString() + " catalog item(s) - Time : " + Time.time.ToString() + "\n", Logger.DebugMask.GuidelineLoading);

        if (unavailableItemsId != null && unavailableItemsId.Count > 0)
        {
            foreach (string item in unavailableItemsId)
            {
                OnCatalogItemUnavailable(item);
            }
        }

        if (items != null)
        {
            foreach (var item in items)
            {
                if (item == null)
                {
                    Logger.LogError("Item is null!");
                    continue;
                }
                if (item.Id == null)
                {
                    Logger.LogError("Item external id is null!");
                    continue;
                }

                Logger.Log("Item " + item.Id + " received\n", Logger.DebugMask.GuidelineInit);

                // Variant items skip the type and asset checks and always build their
                // representation.
                if (item.HasVariantInfo)
                {
                    LibEntry libEntry = new LibEntry(item);
                    libEntry.CreateVisualRepresentation(OnCatalogItemResourcesAvailable);
                }
                else
                {
                    // Furniture or fixture: no asset resolves immediately, an asset without a url
                    // fails the request, and otherwise the 3D asset is loaded.
                    if (item.Type.Equals(_itemTypes.Furniture.Name) || item.Type.Equals(_itemTypes.Fixture.Name))
                    {
                        if (item.Model3D?.Asset == null)
                        {
                            var dummyLibEntry = new LibEntry(item);
                            OnCatalogItemResourcesAvailable(dummyLibEntry);
                        }
                        else if (string.IsNullOrEmpty(item.Model3D.Asset.Url))
                        {
                            Logger.LogError(item.Name + ": Model 3D asset url is undefined! Model3D: " + item.Model3D.Id);
                            OnCatalogItemUnavailable(item.Id);
                        }
                        else
                        {
                            LibEntry libEntry = new LibEntry(item);
                            libEntry.CreateVisualRepresentation(OnCatalogItemResourcesAvailable);
                        }
                    }
                    else if (item.Type.Equals(_itemTypes.CompositeObject3D.Name))
                    {
                        if (item.Model3D == null)
                        {
                            var dummyLibEntry = new LibEntry(item);
                            OnCatalogItemResourcesAvailable(dummyLibEntry);
                        }
                        else if (!_sessionInfo.Value.IsV5 && item.Model3D.Asset == null)
                        {
                            var dummyLibEntry = new LibEntry(item);
                            OnCatalogItemResourcesAvailable(dummyLibEntry);
                        }
                        else
                        {
                            Logger.LogCritical(item.Name + " is a 3D Composite with a Model 3D ! Model3D: " + item.Model3D.Id);
                            OnCatalogItemUnavailable(item.Id);
                        }
                    }
                    else if (item.Model3D?.Asset == null || string.IsNullOrEmpty(item.Model3D.Asset.Url))
                    {
                        Logger.LogError(item.Name + ": Model 3D asset url is undefined! Model3D: " + item.Model3D?.Id);
                        OnCatalogItemUnavailable(item.Id);
                    }
                    else
                    {
                        LibEntry libEntry = new LibEntry(item);
                        libEntry.CreateVisualRepresentation(OnCatalogItemResourcesAvailable);
                    }
                }
            }
        }
        else
        {
            Logger.LogError("Items received are null!\n");
        }
    }

    /// <summary>
    /// With a ScreenshoterManager present, HD is used when it does not use the HD raycaster.
    /// Otherwise the user HD setting decides. Any exception falls back to LD.
    /// </summary>
    private bool UseHDTexture()
    {
        bool setting = false;
        try
        {
            if (ScreenshoterManager.GetInstance() != null)
            {
                setting = !ScreenshoterManager.GetInstance().UseHDRaycaster;
            }
            else
            {
                UserSettings.GetInstance().GetSetting(Setting.HD, out setting);
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Could not get HD setting: " + e.Message);
        }

        return setting;
    }

    /// <summary>
    /// Answers every waiting callback with null and removes the id. A later RequestLibEntry for it
    /// is therefore queued afresh.
    /// </summary>
    void OnCatalogItemUnavailable(string itemId)
    {
        Logger.LogError("LibEntry " + itemId + " unavailable!\n");

        Action<LibEntry> callback = null;
        if (!string.IsNullOrEmpty(itemId) && m_onLibEntryAvailableCallbacks.TryGetValue(itemId, out callback))
        {
            if (callback != null)
            {
                callback(null);
            }
            else
            {
                Logger.LogError("No lib entry available callbacks!\n");
            }

            m_onLibEntryAvailableCallbacks.Remove(itemId);
        }
        else
        {
            Logger.LogError("No callback from item id : " + itemId + "\n");
        }
    }

    /// <summary>
    /// Adds the entry to the shared LibEntry.Library unless the id is already there, hands it to
    /// the waiting callbacks and removes them. OnResourceLoaded is raised for every entry, even one
    /// with no waiting callback.
    /// </summary>
    void OnCatalogItemResourcesAvailable(LibEntry libEntry)
    {
        Logger.Log("LibEntry " + libEntry.CatalogItem.Id + " resources available\n", Logger.DebugMask.GuidelineInit);

        if (!LibEntry.Library.ContainsKey(libEntry.CatalogItem.Id))
        {
            LibEntry.Library.Add(libEntry.CatalogItem.Id, libEntry);
        }
        else 
        {
            Logger.LogError("LibEntry with id : " + libEntry.CatalogItem.Id + " already exists in library!\n");
        }

        Action<LibEntry> callback;
        if (m_onLibEntryAvailableCallbacks.TryGetValue(libEntry.CatalogItem.Id, out callback))
        { 
            if (callback != null)
            {
                callback(libEntry);
            }
            else
            {
                Logger.LogError("No lib entry available callbacks!\n");
            }

            m_onLibEntryAvailableCallbacks.Remove(libEntry.CatalogItem.Id);
        }

        OnResourceLoaded?.Invoke();
    }

    /// <summary>
    /// A null callback is rejected outright, and an empty id answers with null. For an id already
    /// pending, the callback is combined with the existing ones and the new composite root id is
    /// ignored. Otherwise the id is queued with its root for the next batch.
    /// </summary>
    public void RequestLibEntry(string libEntryId, string compositeRootExternalId, Action<LibEntry> onLibEntryAvailableCallback)
    {
        if (onLibEntryAvailableCallback == null)
        {
            Logger.LogError("Action<LibEntry> is null!");
            return;
        }

        if (string.IsNullOrEmpty(libEntryId))
        {
            Logger.LogError("Requested libentry id is null!");
            onLibEntryAvailableCallback(null);
            return;
        }
        
        if (m_onLibEntryAvailableCallbacks.ContainsKey(libEntryId))
        {
            m_onLibEntryAvailableCallbacks[libEntryId] += onLibEntryAvailableCallback;
        }
        else
        {
            m_onLibEntryAvailableCallbacks.Add(libEntryId, onLibEntryAvailableCallback);
            var kvp = new KeyValuePair<string, string>(libEntryId, compositeRootExternalId);
            if (!m_requestedLibraryEntries.Contains(kvp))
            {
                m_requestedLibraryEntries.Enqueue(kvp);

                if (m_requestedLibraryEntries.Count > m_requestedLibraryEntriesMaxCount)
                {
                    m_requestedLibraryEntriesMaxCount = m_requestedLibraryEntries.Count;
                }
                Logger.Log("Request lib entry : " + libEntryId + "\n", Logger.DebugMask.GuidelineInit);
            }
        }
    }

    /// <summary>
    /// Queues an item for Update to instantiate. An item still in the queue is rejected, and its
    /// new callback is dropped.
    /// </summary>
    public void RequestLoadItemContent(DummyLibItem item, Action onLoadedCallback)
    {
        if (!m_itemsToLoad.Contains(item))
        {
            m_itemsToLoad.Enqueue(item);
            m_onItemLoadedCallbacks.Add(item, onLoadedCallback);
        }
        else
        {
            Logger.LogError("Item already requested to load content!\n");
        }
    }

    /// <summary>
    /// Instantiates the item's library entry, records a reference keyed by the item's transform and
    /// parents the representation at the item's origin with no rotation. If the entry or
    /// representation is missing, it logs and invokes the completion callback right away.
    /// </summary>
    void InstantiateVisualRepresentation(DummyLibItem item)
    {
        if (item == null)
        {
            Logger.LogError("Item is null!\n");
            return;
        }
        if (item.Model.LibEntry == null)
        {
            Logger.LogError("Unable to load item  " + item.m_id + " content as lib entry is undefined!\n");
            OnItemContentLoaded(item);
            return;
        }

        IVisualRepresentation visualRepresentation = item.Model.LibEntry.Instantiate();
        if (visualRepresentation == null)
        {
            Logger.LogError("Unable to load item  " + item.m_id + " content as lib entry : " + item.Model.LibEntry.CatalogItem.Id + " root transform is undefined!\n");
            OnItemContentLoaded(item);
            return;
        }

        item.Model.LibEntry.AddReference(item.transform);
        Transform root = visualRepresentation.Root;
        root.parent        = item.transform;
        root.localPosition = Vector3.zero;
        root.localRotation = Quaternion.identity;

        item.VisualRepresentation = visualRepresentation;
    }

    /// <summary>
    /// Multiplies the representation's scale by the item's serialized scale, component by
    /// component. For example, (2, 1, 1) times (0.5, 3, 1) gives (1, 3, 1). A NaN in any component
    /// replaces the whole factor with (1, 1, 1).
    /// </summary>
    void ApplySerializedScale(DummyLibItem item)
    {
        if (item?.VisualRepresentation == null)
        {
            return;
        }

        Transform root          = item.VisualRepresentation.Root;
        Vector3   originalScale = root.localScale;
        Vector3   addedScale    = item.Scale; 
        if (float.IsNaN(addedScale.x) || float.IsNaN(addedScale.y) || float.IsNaN(addedScale.z))
        {
            Logger.LogError("Item : " + item.m_id + " scene scale is invalid : "
                            + addedScale + "  Reset to (1, 1, 1)\n", root);
            addedScale = Vector3.one;
        }
        originalScale.Scale(addedScale);
        root.localScale = originalScale;
    }

    /// <summary>
    /// Invokes the item's callback once and removes it. A second call for the same item only logs
    /// an error.
    /// </summary>
    void OnItemContentLoaded(DummyLibItem item)
    {
        Action onLoadedCallback = null;
        if (m_onItemLoadedCallbacks.TryGetValue(item, out onLoadedCallback))
        {
            onLoadedCallback();
            m_onItemLoadedCallbacks.Remove(item);
        }
        else
        {
            Logger.LogError("Unable to find on item content loaded callback!\n");
        }
    }

    /// <summary>
    /// Builds a mesh object from an image contour. Null info or mannequins give null. With a crop
    /// area, the contour is cropped, shifted to the crop's bottom-left corner in pixels and
    /// extruded to the crop's width and height with the full depth. Hanging and laid shapes use
    /// different axes and offsets. Any other shape type yields an object with no mesh. A crop or
    /// extrusion failure returns null.
    /// </summary>
    public Transform GenerateVariantFromImageVariantInfo(IVariantInfo variantInfo, List<Vector2> contourPoints, Material sharedMaterial, Vector2 textureSize)
    {
        if(variantInfo == null || variantInfo.ShapeType == ShapeType.Mannequin)
        {
            // Don't create mesh
            return null;
        }

        if(variantInfo.CropArea != null)
        {
            try
            {
                contourPoints = _contourCropper.Crop(contourPoints, textureSize, variantInfo.Size, variantInfo.CropArea.Center, variantInfo.CropArea.Size);
            }
            catch(Exception e)
            {
                Logger.LogError("Fail to crop the contour for variant with id " + variantInfo.Id + ". \n" + e);
                return null;
            }
        }

        Mesh mesh = null;
        try
        {
            Vector3 size = variantInfo.CropArea != null
                ? new Vector3(variantInfo.CropArea.Size.x, variantInfo.CropArea.Size.y, variantInfo.Size.z)
                : variantInfo.Size;
            
            // Computed from the full texture before textureSize is narrowed to the crop, so it
            // measures a pixel of the whole image.
            Vector2 pixelSize                = new Vector2(1f / textureSize.x, 1f / textureSize.y);
            Vector2 bottomLeftCornerInPixels = Vector2.zero;
            // If there's a crop area : 
            //     . Convert the crop area and texture size to pixels
            //     . Move the contour to fit bottom left corner of the crop area
            if (variantInfo.CropArea != null)
            {
                // Converts the crop center from variant units to pixels. With size (2, 1), a 1000
                // by 500 texture, center (1, 0.5) and crop size (1, 0.5), the center is (500, 250)
                // pixels. The cropped texture size becomes (500, 250), and the bottom-left corner
                // becomes (250, 125).
                Vector2 center = new Vector2(
                    variantInfo.CropArea.Center.x * textureSize.x / variantInfo.Size.x,
                    variantInfo.CropArea.Center.y * textureSize.y / variantInfo.Size.y);
                textureSize *= variantInfo.CropArea.Size / variantInfo.Size;
                bottomLeftCornerInPixels = center - textureSize / 2;
                contourPoints = contourPoints.ConvertAll(elem => elem - bottomLeftCornerInPixels);
            }

            if (variantInfo.ShapeType == ShapeType.Hanging)
            {
                // Hanging shapes are extruded along the Up axis with (0.5, 0.5, 1) and a last
                // argument of 0. Laid shapes below use Forward with (0.5, 1, 0.5) and 0.06.
                mesh = _imageToMeshExtruder.Extrude(contourPoints, textureSize, size, new Vector3(0.5f, 0.5f, 1f), CustomUnityMesh.Axis.Up, variantInfo.EdgeRoundingLevel, pixelSize, bottomLeftCornerInPixels, 0f);
            }
            else if (variantInfo.ShapeType == ShapeType.Laid)
            {
                mesh = _imageToMeshExtruder.Extrude(contourPoints, textureSize, size, new Vector3(0.5f, 1f, 0.5f), CustomUnityMesh.Axis.Forward, variantInfo.EdgeRoundingLevel, pixelSize, bottomLeftCornerInPixels, 0.06f);
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to generate variant mesh for variant with id " + variantInfo.Id + ". \n" + e);
            return null;
        }

        // The object is named after the variant id and renders the mesh with the shared material
        // passed in. The caller owns the returned transform.
        var go = new GameObject(variantInfo.Id);
        go.AddComponent<MeshRenderer>().sharedMaterial = sharedMaterial;
        go.AddComponent<MeshFilter>().sharedMesh = mesh;

        return go.transform;
    }

    /// <summary>
    /// Extracts a contour with a threshold argument of 0.01. A texture that is not readable is
    /// first blitted into a temporary ARGB32 copy, which the finally block destroys even when
    /// extraction throws. The caller's texture is never modified.
    /// </summary>
    public List<Vector2> GetContour(Texture2D texture)
    {
        Texture2D readableCopy = null;
        if (!texture.isReadable)
        {
            readableCopy = _graphicUtils.BlitToTexture2D(texture, TextureFormat.ARGB32, false, -1, -1, RenderTextureFormat.Default);
            texture = readableCopy;
        }

        var contourExtractor = _contourFactory.Create();
        try
        {
            return contourExtractor.GetContour(texture, 0.01f);
        }
        finally
        {
            if (readableCopy != null)
            {
                Destroy(readableCopy);
            }
        }
    }
}
