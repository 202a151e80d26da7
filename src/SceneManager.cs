using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Manages the lifecycle of the current guideline document
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Managers/Scene manager")]
public partial class SceneManager : MonoBehaviour
{
    /// <summary>
    /// Guideline document version supported by this app
    /// </summary>
    public static int LATEST_DOCUMENT_VERSION = 6;
    /// <summary>
    /// Singleton instance
    /// </summary>
    static private SceneManager m_instance = null;

    /// <summary>
    /// Obtains the instance
    /// </summary>
    /// <returns></returns>
    static public SceneManager GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// The floor item prefab
    /// </summary>
    public GameObject m_floorObject = null;

    /// <summary>
    /// The loaded item full count
    /// </summary>
    private int m_loadedItemFullCount = 0;
    /// <summary>
    /// Gets the loaded item full count.
    /// </summary>
    /// <value>The loaded item full count.</value>
    public int LoadedItemFullCount
    {
        get { return m_loadedItemFullCount; }
    }
    /// <summary>
    /// Maximum attributed node id
    /// </summary>
    private int m_maxRegisteredNodeId = -2;
    /// <summary>
    /// Gets and private sets the maximum registered node identifier.
    /// </summary>
    /// <value>The maximum registered node identifier.</value>
    public int MaxRegisteredNodeId
    {
        get { return m_maxRegisteredNodeId; }
        set {
            Logger.Log("Set MaxRegisteredNodeId : " + value + "\n");
            m_maxRegisteredNodeId = value;
        }
    }
    /// <summary>
    /// The registered nodes
    /// </summary>
    private Dictionary<int, Node> m_registeredNodes = null;

    /// <summary>
    /// The nodes to load
    /// </summary>
    private int m_nodesToLoadCount = 0;

    /// <summary>
    /// The scene nodes
    /// </summary>
    private int m_sceneNodesCount = 0;

    /// <summary>
    /// The scene loading start time
    /// </summary>
    private long m_sceneLoadingStartTime = 0;

    /// <summary>
    /// Whether to have to check for hidden nodes
    /// </summary>
    private bool _needToCheckForHiddenNodes = true;

    /// <summary>
    /// Whether hidden nodes are present or not
    /// </summary>
    private bool _containsHiddenNodes = true;

    /// <summary>
    /// Loaded 2D documents by id
    /// </summary>
    private Dictionary<G2dExternalIdInfo, LORREDOR.Displayer.Resources.G2dDocumentResource> m_loadedG2dDocuments = null;

    /// <summary>
    /// The on scene loaded callback
    /// </summary>
    private Action<bool> m_onSceneItemsLoadedCallback = null;

    /// <summary>
    /// callback invoked when guideline has been fully loaded.
    /// </summary>
    private Action<bool> _onGuidelineFullyLoadedCallback = null;

    /// <summary>
    /// callback invoked when scene is ready to be displayed in UI.
    /// </summary>
    private Action _onSceneReadyForUIDisplay = null;

    /// <summary>
    /// Whether scene document has been received for current session element
    /// </summary>
    private bool _sceneDocumentAvailable = false;

    /// <summary>
    /// Defines if the inspected guideline doesn't have any nodes inside
    /// </summary>
    private bool m_isEmptyGuideline = false;

    /// <summary>
    /// Guideline being loaded
    /// </summary>
    private IGuideline _guideline = null;

    /// <summary>
    /// 3D composite item bieng loaded
    /// </summary>
    private ICatalogItem _composite3DItem = null;

    /// <summary>
    /// callback invoked whern Guideline has been saved
    /// </summary>
    private Action<bool> m_onGuidelineSavedCallback = null;

    /// <summary>
    /// Gets the identifier of the creator of the currently loaded document
    /// </summary>
    public string DocumentCreatorId
    {
        get
        {
            if (_sessionInfo.Value.GuidelineContext)
            {
                // Lower-cased here, so comparisons against this id do not depend on how the source
                // cased it.
                return (_guideline == null) ? string.Empty : _guideline.CreatorId.ToLower();
            }
            else
            {
                return (_composite3DItem == null) ? string.Empty : _composite3DItem.CreatorId.ToLower();
            }
        }
    }


    /// <summary>
    /// Gets the identifier provided by external source API
    /// </summary>
    public string DocumentExternalId
    {
        get
        {
            return _sessionInfo.Value.ElementId;
        }
    }

    /// <summary>
    /// Gets the market identifiers of the currently loaded document, indexed by position.
    /// </summary>
    public SerializableDictionary<int, string> DocumentMarketIdDictionary
    {
        get
        {
            List<string> marketIds;
            if (_sessionInfo.Value.GuidelineContext)
            {
                // Returns null rather than an empty dictionary when there are no market ids. For
                // example, ["a","b"] gives {0:"a", 1:"b"}.
                marketIds = _guideline?.MarketIdList;
            }
            else
            {
                marketIds = _composite3DItem?.MarketIdList;
            }

            if (marketIds == null || marketIds.Count <= 0)
            {
                return null;
            }

            SerializableDictionary<int, string> marketIdDictionary = new SerializableDictionary<int, string>();
            for (int i = 0; i < marketIds.Count; ++i)
            {
                marketIdDictionary.Add(i, marketIds[i]);
            }
            return marketIdDictionary;
        }
    }

    /// <summary>
    /// Gets the market identifiers of the currently loaded document.
    /// </summary>
    public List<string> DocumentMarketIdList
    {
        get
        {
            if (_sessionInfo.Value.GuidelineContext)
            {
                return _guideline?.MarketIdList;
            }
            return _composite3DItem?.MarketIdList;
        }
    }

    /// <summary>
    /// Gets the linked folder identifiers of the current guideline.
    /// </summary>
    public List<string> DocumentLinkedFolderIdList
    {
        get
        {
            return _guideline?.LinkedFolderIdList;
        }
    }

    /// <summary>
    /// Gets the linked brand identifiers of the current guideline.
    /// </summary>
    public List<string> DocumentLinkedBrandIdList
    {
        get
        {
            return _guideline?.LinkedBrandIdList;
        }
    }

    /// <summary>
    /// Gets the linked brand and folder identifiers of the current guideline, indexed by position.
    /// </summary>
    public SerializableDictionary<int, string> DocumentLinkedFolderIdDictionary
    {
        get
        {
            if (_sessionInfo.Value.GuidelineContext)
            {
                List<string> linkedIds;
                if (_guideline.LinkedBrandIdList == null)
                {
                    linkedIds = _guideline.LinkedFolderIdList;
                }
                else if (_guideline.LinkedFolderIdList == null)
                {
                    linkedIds = _guideline.LinkedBrandIdList;
                }
                else
                {
                    // Brand ids come first and folder ids follow with continuing indices. For
                    // example, brands [b1] and folders [f1,f2] give {0:b1, 1:f1, 2:f2}.
                    linkedIds = _guideline.LinkedBrandIdList.Concat(_guideline.LinkedFolderIdList).ToList();
                }

                SerializableDictionary<int, string> linkedIdDictionary = new SerializableDictionary<int, string>();
                if (linkedIds != null)
                {
                    for (int i = 0; i < linkedIds.Count; ++i)
                    {
                        linkedIdDictionary.Add(i, linkedIds[i]);
                    }
                }
                // In a guideline context an empty dictionary is returned even when both lists are
                // null. Outside it the result is null.
                return linkedIdDictionary;
            }
            return null;
        }
    }

    /// <summary>
    /// The floor item
    /// </summary>
    private Item m_floorItem = null;

    /// <summary>
    /// Has or not errors concerning node id uniqueness
    /// </summary>
    private bool m_hasNodeUIDUniquenessErrors = false;

    /// <summary>
    /// Translation from duplicated node id to new ids
    /// </summary>
    private Dictionary<int, int> m_duplicatedNodeIdsNewIds = null;

    /// <summary>
    /// Whether manager is in saving state
    /// </summary>
    private bool m_isSaving = false;

    private LORREDOR.Input.InputEventListener m_inputEventListener;

    /// <summary>
    /// Starts loading the guideline document
    /// </summary>
    /// <param name="guidelineId">The Guideline identifier.</param>
    public void GetGuideline(string guidelineId)
    {
        // Cleared before the request so that IsDocumentAvailable, and therefore CanSave, stay
        // false until a new source arrives.
        _sceneDocumentAvailable = false;
        try
        {
            // Request guideline for identified document id
            _guidelineRequester.Request(guidelineId, OnGuidelineAvailable);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not request guideline! " + e.Message);
            // A request that throws synchronously takes the same path as a null response, so every
            // failure ends in the same notification or quit.
            OnGuidelineAvailable(null);
        }
    }

    /// <summary>
    /// Called when guideline external details are available (from catalog)
    /// </summary>
    /// <param name="guideline">The guideline.</param>
    private void OnGuidelineAvailable(IGuideline guideline)
    {
        if (guideline == null)
        {
            if (ScreenshoterManager.GetInstance() != null)
            {
                ScreenshoterManager.GetInstance().LogOutAndQuit(false);
            }
            else
            {
                NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Error retrieving guideline! It may be corrupted or unavailable"), LORREDOR.UI.Interface.NotificationSkin.Basic);
            }
            return;
        }

        _guideline = guideline;

        // In AutoSaveSourceV5 sessions the campaign lookup, locale wait and backup choice are
        // skipped. The source is requested directly, and UI-ready listeners run without waiting
        // for it.
        if (_sessionInfo.Value.AutoSaveSourceV5)
        {
            RequestGuidelineSource();
            _onSceneReadyForUIDisplay?.Invoke();
            Logger.Log($"Guideline creation date : " +
                $"{(_guideline.CreationDate.HasValue ? _guideline.CreationDate.ToString() : "Could not get the creation date")}");
            Logger.Log($"Guideline last update date : " +
                $"{(_guideline.LastUpdateDate.HasValue ? _guideline.LastUpdateDate.ToString() : "Could not get the last update date")}");
            
            return;
        }

        // In the DISPLAY project, the backup is set up before the campaign is fetched. Without a
        // campaign id, the flow continues at once with a null campaign.
        if (_sessionInfo.Value.Project == Project.DISPLAY)
        {
            if (UseGuidelineBackup)
            {
                SetupGuidelineBackup(_guideline, true);
            }
            if (!string.IsNullOrEmpty(_guideline.CampaignId))
            {
                _campaignRequester.Request(_guideline.CampaignId, OnCampaignAvailable);
            }
            else
            {
                OnCampaignAvailable(null);
            }
        }
        else
        {
            // Other projects skip the campaign and the locale wait, and this path does not raise
            // the UI-ready callback.
            RequestGuidelineSource();
        }
    }

    /// <summary>
    /// Called when campaign info is available
    /// </summary>
    /// <param name="campaign">The campaign.</param>
    private void OnCampaignAvailable(ICampaign campaign)
    {
        LORREDOR.UI.Interface.SceneInfo sceneInfo = new LORREDOR.UI.Interface.SceneInfo() { name = _guideline.Name };
        // Despite its name, true means the guideline's own dates still need to be applied.
        // Campaign dates win only when a campaign exists and the guideline uses campaign dates.
        bool dateIsSet = true;
        if (campaign != null)
        {
            sceneInfo.campaign = campaign.Name;
            if (_guideline.UseCampaignDates)
            {
                dateIsSet = false;
                sceneInfo.startDate = _localizer.Localize(campaign.StartDate, false);
                sceneInfo.endDate = _localizer.Localize(campaign.EndDate, false);
            }
        }

        if (dateIsSet)
        {
            // Guideline dates are shown only as a pair. If either one is missing, no dates are
            // set.
            if (_guideline.StartDate.HasValue && _guideline.EndDate.HasValue)
            {
                sceneInfo.startDate = _localizer.Localize(_guideline.StartDate.Value, false);
                sceneInfo.endDate = _localizer.Localize(_guideline.EndDate.Value, false);
            }
        }

        LORREDOR.UI.Interface.UIMainController.Instance.sceneInfo.Value = sceneInfo;

        StartCoroutine(WaitForLocales(SelectGuidelineSource));
    }

    /// <summary>
    /// Waits for locales to be loaded
    /// </summary>
    /// <param name="onLocalesReceived"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator WaitForLocales(Action onLocalesReceived)
    {
        // Only the DISPLAY project waits for the locales flag, which the listener registered in
        // Init sets. UI-ready listeners run before the continuation.
        if (_sessionInfo.Value.Project == Project.DISPLAY)
        {
            while (!_localesAvailable)
            {
                yield return null;
            }
        }

        _onSceneReadyForUIDisplay?.Invoke();

        onLocalesReceived?.Invoke();
    }

    private string _loadingText = string.Empty;
    private GameObject _loadingPopup = null;

    /// <summary>
    /// Displays the scene loading progress popup.
    /// </summary>
    private void ShowLoadingPopup()
    {
        _loadingText = _localizer.Localize("guideline.3d.popup.progressBar.content");
        _loadingPopup = LORREDOR.UI.Interface.UIMainController.Instance.DisplayPopup(new LORREDOR.UI.Interface.PopupContext("guideline.3d.popup.progressBar.title", null, LORREDOR.UI.Interface.PopupContext.Mode.NoButton, true), LORREDOR.UI.Interface.PopupSkin.ProgressBar);

        _loadingPopup.GetComponent<ProgressDisplayer>().SetProgressDelegates(() => LoadingProgress, GetProgressText);
    }

    /// <summary>
    /// Hides the scene loading progress popup.
    /// </summary>
    private void HideLoadingPopup()
    {
        StartCoroutine(HideLoadingPopupRoutine());
    }
    private System.Collections.IEnumerator HideLoadingPopupRoutine()
    {
        // Hiding can be requested before the popup has been assigned. This waits frame by frame
        // until one exists and then destroys it.
        while (_loadingPopup == null)
        {
            yield return null;
        }
        GameObject.Destroy(_loadingPopup);
    }

    /// <summary>
    /// Returns the text to display during scene loading
    /// </summary>
    /// <returns></returns>
    private string GetProgressText()
    {
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            // Holding Left Alt swaps the text for a debug readout. For example, a library progress
            // of 0.437 shows as 43%.
            return "LibEntries ( " + Mathf.Floor(100 * AssetManager.GetInstance().LibraryEntriesLoadingProgress) + "%) Items (" + NodesToLoadCount + ")";
        }
        return _loadingText;
    }

    /// <summary>
    /// Gets the loading progress.
    /// </summary>
    /// <value>The loading progress.</value>
    public float LoadingProgress
    {
        get
        {
            if (m_sceneNodesCount > 0)
            {
                // Fraction of scene nodes no longer pending. For example, 30 left out of 120 gives
                // 1 - 30/120 = 0.75. An empty guideline reports 1 so the bar reads complete, and
                // anything else without a node count reports 0.
                return 1.0f - ((float)m_nodesToLoadCount / (float)m_sceneNodesCount);
            }
            else if(m_isEmptyGuideline)
            {
                return 1f;
            }
            return 0.0f;
        }
    }

    /// <summary>
    /// Generates scene document sources for given project session element.
    /// </summary>
    /// <returns>The scene sources.</returns>
    private IReadOnlyDictionary<LORREDOR.Displayer.Scene.Writer.DataFormat, string> GenerateSceneSources()
    {
        int itemsCountToSave = 0;
        // The root itself is not counted and deleted nodes are skipped, which matches what the
        // writer saves.
        GetItemsCount(GetRootNode(), ref itemsCountToSave, false, false);

        return WriteScene(itemsCountToSave);
    }

    /// <summary>
    /// Interface dependency injection setup
    /// </summary>
    /// <param name="localizer">The Localizer instance.</param>
    /// <param name="applicationFocusController">The application focus controller.</param>
    /// <param name="campaignRequester">The campaign requester.</param>
    /// <param name="guidelineRequester">The guideline requester.</param>
    /// <param name="guidelineSourceRequester">The guideline source requester.</param>
    /// <param name="catalogFilterFactory">The filter catalog factory.</param>
    /// <param name="itemListRequester">The item list requester.</param>
    /// <param name="sceneSourceSaver">The scene source saver.</param>
    /// <param name="sessionInfo">The session info</param>
    /// <param name="compositeExporter">The composite uploader</param>
    /// <param name="brideBex">The LORREDOR Display launcher</param>
    [Zenject.InjectAttribute]
    [JetBrains.Annotations.UsedImplicitly]
    private void Init(
        ILocalizer localizer,
        IApplicationFocusController applicationFocusController,
        ICampaignRequester campaignRequester,
        IGuidelineRequester guidelineRequester,
        Zenject.LazyInject<IGuidelineSourceRequester> guidelineSourceRequester,
        ElementFilterFactory<ICatalogItemFilter> catalogFilterFactory,
        IElementListRequester<ICatalogItem, ICatalogItemFilter> itemListRequester,
        Zenject.LazyInject<ISceneSourceSaver> sceneSourceSaver,
        Zenject.LazyInject<ISessionInfo> sessionInfo,
        Zenject.LazyInject<ICompositeExporter> compositeExporter,
        Zenject.LazyInject<BrideBex> brideBex,
        Zenject.LazyInject<IGuidelineBackup> guidelineBackup,
        IAppVersion appVersion,
        INetwork network)
    {
        _applicationFocusController = applicationFocusController;
        _localizer = localizer;
        _campaignRequester = campaignRequester;
        _guidelineRequester = guidelineRequester;
        _guidelineSourceRequester = guidelineSourceRequester;
        _catalogFilterFactory = catalogFilterFactory;
        _itemListRequester = itemListRequester;
        _sceneSourceSaver = sceneSourceSaver;
        _sessionInfo = sessionInfo;
        _compositeExporter = compositeExporter;
        _brideBex = brideBex;
        _guidelineBackup = guidelineBackup;
        _appVersion = appVersion;
        _network = network;

        // Set by the localizer once texts are available. WaitForLocales polls this flag.
        _localizer.AddLocalizedTextsAvailableListener(() => _localesAvailable = true);
    }

    /// <summary>
    /// Chooses between the local guideline backup and the remote guideline source.
    /// </summary>
    private void SelectGuidelineSource()
    {
        // Load must return true for a backup to be offered. If the user declines the popup, the
        // remote source is requested instead.
        if (UseGuidelineBackup && _guidelineBackup.Value.Load(_guideline))
        {
            ShowLoadGuidelineBackupPopup(
                _guidelineBackup.Value.GetUtcTime().ToLocalTime(),
                () =>
                {
                    OnGuidelineSourceReceived(_guidelineBackup.Value.GetSource());
                    // A backup restored from the local file differs from the server copy, so the
                    // scene is marked as altered and treated as unsaved.
                    CommandManager.GetInstance().IsSceneAltered = true;
                },
                RequestGuidelineSource);
            return;
        }

        RequestGuidelineSource();
    }

    /// <summary>
    /// Whether locales have been loaded.
    /// </summary>
    private bool _localesAvailable = false;

    /// <summary>
    /// Handle to the current notification
    /// </summary>
    private NotificationManager m_currentNotification = null;

    /// <summary>
    /// The Localizer instance.
    /// </summary>
    private ILocalizer _localizer = null;

    /// <summary>
    /// The controller for application focused state.
    /// </summary>
    private IApplicationFocusController _applicationFocusController = null;

    /// <summary>
    /// The requester that obtains campaign informations.
    /// </summary>
    private ICampaignRequester _campaignRequester = null;

    /// <summary>
    /// The requester that obtains guideline informations.
    /// </summary>
    private IGuidelineRequester _guidelineRequester = null;

    /// <summary>
    /// The requester that obtains guideline document source.
    /// </summary>
    private Zenject.LazyInject<IGuidelineSourceRequester> _guidelineSourceRequester = null;

    /// <summary>
    /// Catalog element filters provider.
    /// </summary>
    private ElementFilterFactory<ICatalogItemFilter> _catalogFilterFactory = null;

    /// <summary>
    /// project session element details.
    /// </summary>
    private Zenject.LazyInject<ISessionInfo> _sessionInfo = null;

    /// <summary>
    /// Composite item exporter
    /// </summary>
    private Zenject.LazyInject<ICompositeExporter> _compositeExporter;

    /// <summary>
    /// LORREDOR Display launcher
    /// </summary>
    private Zenject.LazyInject<BrideBex> _brideBex = null;

    /// <summary>
    /// Guideline Backup management
    /// </summary>
    private Zenject.LazyInject<IGuidelineBackup> _guidelineBackup;

    /// <summary>
    /// The application version.
    /// </summary>
    private IAppVersion _appVersion = null;

    /// <summary>
    /// The network.
    /// </summary>
    private INetwork _network = null;

    /// <summary>
    /// The provider of catalog items list.
    /// </summary>
    private IElementListRequester<ICatalogItem, ICatalogItemFilter> _itemListRequester = null;

    /// <summary>
    /// The provider that saves scene documents sources.
    /// </summary>
    private Zenject.LazyInject<ISceneSourceSaver> _sceneSourceSaver = null;

    /// <summary>
    /// Called once called when the script instance is being loaded.
    /// </summary>
    public void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Scene manager must be a singleton!\n");
            // Destroy(this) removes only this component, so a second SceneManager leaves its
            // GameObject in place and the first instance stays registered.
            Destroy(this);
        }
        else
        {
            // Enforcing the use of decimal '.'
            var currentThreadCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            currentThreadCulture.NumberFormat.NumberDecimalSeparator = ".";
            CultureInfo.CurrentCulture = currentThreadCulture;

            // Registering the manager
            m_instance = this;

            Logger.Log("Scene manager initialized\n", Logger.DebugMask.Scene);

            m_loadedG2dDocuments = new Dictionary<G2dExternalIdInfo, LORREDOR.Displayer.Resources.G2dDocumentResource>();

            // Creating nodes dictionary
            m_registeredNodes = new Dictionary<int, Node>();

            // Creating duplicated node ids to new ids dictionary
            m_duplicatedNodeIdsNewIds = new Dictionary<int, int>();

            // Floor pre-spawning
            if (m_floorObject != null)
            {
                GameObject floorItem = UnityEngine.Object.Instantiate(m_floorObject, Vector3.zero, Quaternion.identity);
                m_floorItem = floorItem.GetComponent<Item>();
                // The floor item is initialized with id -1.
                m_floorItem.Init(-1, new LORREDOR.Displayer.Items.Model.ItemModel());
            }
            else
            {
                Logger.LogError("Floor object is undefined\n");
            }
        }
    }

    /// <summary>
    /// Called on the frame when a script is enabled just before any of the Update methods is called the first time.
    /// </summary>
    public void Start()
    {
        AddOnGuidelineFullyLoadedCallback(x => { if (x) { Logger.Log("### GUIDELINE FULLY LOADED ###\n"); } });

        if (ScreenshoterManager.GetInstance() == null)
        {
            m_inputEventListener = new LORREDOR.Input.InputEventListener(InputController.Main, "default");
        }
        else
        {
            // With a screenshot manager present, the component is disabled, so Update and its save
            // shortcut never run and no input listener is created.
            this.enabled = false;
        }
    }

    /// <summary>
    /// Called every frame, if the MonoBehaviour is enabled
    /// </summary>
    public void Update()
    {
        if (m_inputEventListener != null && m_inputEventListener.GetInputEvent("save"))
        {
            Save();
        }
    }

    private void OnApplicationQuit()
    {
        // The handler is removed only when the backup could have added it.
        if (UseGuidelineBackup)
        {
            _network.OnAllRequestsBlocked -= OnAllRequestsBlocked;
        }
    }

    /// <summary>
    /// Registers OnSceneReadyForUIDisplay callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void AddOnSceneReadyForUIDisplayCallback(System.Action callback)
    {
        if (_onSceneReadyForUIDisplay != null)
        {
            // Listeners accumulate in one multicast delegate. Removing the last one leaves it
            // null, which the ?. invocations tolerate.
            _onSceneReadyForUIDisplay += callback;
        }
        else
        {
            _onSceneReadyForUIDisplay = callback;
        }
    }

    /// <summary>
    /// Unregisters the OnSceneReadyForUIDisplay callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void RemoveOnSceneReadyForUIDisplayCallback(System.Action callback)
    {
        if (_onSceneReadyForUIDisplay != null)
        {
            _onSceneReadyForUIDisplay -= callback;
        }
    }


    /// <summary>
    /// Registers OnSceneLoaded callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void AddOnSceneItemsLoadedCallback(Action<bool> callback)
    {
        if (m_onSceneItemsLoadedCallback == null)
        {
            m_onSceneItemsLoadedCallback = callback;
        }
        else
        {
            m_onSceneItemsLoadedCallback += callback;
        }
    }

    /// <summary>
    /// Unregisters the OnSceneLoaded callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void RemoveOnSceneItemsLoadedCallback(Action<bool> callback)
    {
        if (m_onSceneItemsLoadedCallback != null)
        {
            m_onSceneItemsLoadedCallback -= callback;
        }
    }
    /// <summary>
    /// Registers OnSceneLoaded callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void AddOnGuidelineFullyLoadedCallback(Action<bool> callback)
    {
        if (_onGuidelineFullyLoadedCallback == null)
        {
            _onGuidelineFullyLoadedCallback = callback;
        }
        else
        {
            _onGuidelineFullyLoadedCallback += callback;
        }
    }

    /// <summary>
    /// Unregisters the OnSceneLoaded callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void RemoveOnGuidelineFullyLoadedCallback(Action<bool> callback)
    {
        if (_onGuidelineFullyLoadedCallback != null)
        {
            _onGuidelineFullyLoadedCallback -= callback;
        }
    }

    /// <summary>
    /// Executed when guideline source has been received from API
    /// </summary>
    /// <param name="content">The Guideline source</param>
    /// <returns></returns>
    private void OnGuidelineSourceReceived(string content)
    {
        if (content != null)
        {
            // A null source means the request failed. An empty one means a guideline with no
            // nodes, which still counts as a successful load.
            if (content.Length > 0)
            {
                LoadGuidelineFromSource(ref content);

                if (_sessionInfo.Value.Project == Project.DISPLAY)
                {
                    // The popup is shown after reading starts. Completion waits at least one
                    // frame, so the popup exists before it is hidden.
                    ShowLoadingPopup();
                }
            }
            else
            {
                Logger.LogWarning("Empty guideline!\n");
                // The empty flag is what makes IsDocumentAvailable true and LoadingProgress report
                // 1 for a guideline without nodes.
                HandleEmptyGuideline();
                if (m_onSceneItemsLoadedCallback != null)
                {
                    m_onSceneItemsLoadedCallback(true);
                }
                if(_onGuidelineFullyLoadedCallback != null)
                {
                    _onGuidelineFullyLoadedCallback(true);
                }
            }
        }
        else
        {
            Logger.LogError("Error requesting guideline " + _guideline.Id + " source!\n");
            NotificationFactory.NotificationController?.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "This guideline was not found. Please try again or contact the support."), LORREDOR.UI.Interface.NotificationSkin.Basic);

            if (m_onSceneItemsLoadedCallback != null)
            {
                m_onSceneItemsLoadedCallback(false);
            }
            if (_onGuidelineFullyLoadedCallback != null)
            {
                _onGuidelineFullyLoadedCallback(false);
            }

            // Quitting waits 5 seconds, during which the error notification is on screen.
            StartCoroutine(QuitApp(5));
        }
        
    }

    /// <summary>
    /// Quits the app.
    /// </summary>
    /// <param name="delay">The delay.</param>
    private System.Collections.IEnumerator QuitApp(float delay)
    {
        yield return new WaitForSeconds(delay);
        Application.Quit();
    }

    /// <summary>
    /// Performs operation to make the manager handling a Guideline document with on nodes inside.
    /// </summary>
    private void HandleEmptyGuideline()
    {
        m_isEmptyGuideline = true;
    }

    /// <summary>
    /// Loads the guideline from source.
    /// </summary>
    /// <param name="sourceString">The source string.</param>
    /// <returns></returns>
    public void LoadGuidelineFromSource(ref string sourceString)
    {
        LORREDOR.Displayer.Scene.Reader.Unity.SceneReader unitySceneReader = new LORREDOR.Displayer.Scene.Reader.Unity.SceneReader();

        // The loading flag is raised only for a non-empty source. An empty one goes straight to
        // the read-error notification and the completion check.
        if (!string.IsNullOrEmpty(sourceString))
        {
            IsLoadingGuidelineScene = true;
        }

        LoadGuidelineFromSource(ref sourceString, unitySceneReader);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the manager is loading a document.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is loading guideline document; otherwise, <c>false</c>.
    /// </value>
    public bool IsLoadingGuidelineScene { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the manager is loading a guideline scene by use of importation command.
    /// </summary>
    public bool IsImportingGuidelineScene => IsLoadingGuidelineScene && !string.IsNullOrEmpty(ImportedGuidelineId);

    /// <summary>
    /// The identifier of the guideline being imported if IsImportingGuidelineScene = true otherwise = string.empty.
    /// </summary>
    public string ImportedGuidelineId { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the manager is loading a composite document.
    /// </summary>
    public bool IsLoadingCompositeScene { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the manager is loading any document.
    /// </summary>
    public bool IsLoadingAnyScene => IsLoadingGuidelineScene || IsLoadingCompositeScene;

    /// <summary>
    /// Gets a value indicating whether the manager is saving.
    /// </summary>
    public bool IsSaving => m_isSaving;

    /// <summary>
    /// Gets a value indicating whether a scene document is available.
    /// </summary>
    public bool IsDocumentAvailable => m_isEmptyGuideline || _sceneDocumentAvailable;

    /// <summary>
    /// Gets a value indicating whether the scene can be saved now.
    /// </summary>
    public bool CanSave => !IsLoadingAnyScene && IsDocumentAvailable && !IsSaving && !CommandManager.GetInstance().IsWaitingForSynchronizedCommandEnd;

    /// <summary>
    /// Loads the imported guideline from source.
    /// </summary>
    /// <param name="sourceString">The source string.</param>
    /// <param name="rootItem">The root node.</param>
    /// <param name="localPosition">The local position.</param>
    /// <param name="resetTranslateVector3">The reset translate vector3.</param>
    /// <param name="guidelineId">The imported guideline identifier.</param>
    public void LoadImportedGuidelineFromSource(
        ref string sourceString, Item rootItem, Vector3 localPosition, Vector3 resetTranslateVector3, string guidelineId)
    {
        // The flag is set before the inputs are checked, so the early CheckLoadingEnd still goes
        // through the guideline completion path, which clears the flag again.
        IsLoadingGuidelineScene = true;
        LORREDOR.Displayer.Scene.Reader.Unity.SceneReader unitySceneReader = new LORREDOR.Displayer.Scene.Reader.Unity.SceneReader(rootItem, localPosition, resetTranslateVector3);

        if (string.IsNullOrEmpty(sourceString) || string.IsNullOrEmpty(guidelineId))
        {
            Logger.LogError($"Can not load the guideline source because its source or id is null or empty.");
            CheckLoadingEnd();
            return;
        }

        // Setting this id is what makes IsImportingGuidelineScene true. The completion coroutine
        // clears it.
        ImportedGuidelineId = guidelineId;

        LoadGuidelineFromSource(ref sourceString, unitySceneReader, true);

    }

    /// <summary>
    /// Loads the document from source.
    /// </summary>
    /// <param name="sourceString">The source string.</param>
    /// <param name="unitySceneReader">The scene reader implementation.</param>
    /// <param name="IsImportGuideline">If set to<c>true</c> [IsImportGuideline].</param>
    private void LoadGuidelineFromSource(ref string sourceString, LORREDOR.Displayer.Scene.Reader.Unity.SceneReader unitySceneReader, bool IsImportGuideline = false)
    {
        _sceneDocumentAvailable = true;

        bool readSuccess = false;

        // With an empty source nothing is read, so readSuccess stays false and the error
        // notification is shown.
        if (!string.IsNullOrEmpty(sourceString))
        {
            // while reading scene document, command manager should not register any command related to scene / a.k.a synchronized commands
            if (GuidelineManager.GetInstance() != null)
            {
                CommandManager.GetInstance().BlockCommandsAlteringScene = true;
            }

            m_sceneLoadingStartTime = System.DateTime.UtcNow.Ticks;

            Logger.Log("Reading unity document format\n");

            readSuccess = unitySceneReader.Read(new LORREDOR.Displayer.Scene.Document.DocumentHandler(ref sourceString));
        }

        if (!readSuccess)
        {
            Logger.LogError("Guideline contents error! " + _guideline.Id);
            NotificationFactory.NotificationController?.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.guidelineContentsError"), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        // Called after reading whatever the outcome. If reading queued no pending nodes, this
        // completes the load right away.
        CheckLoadingEnd();
    }

    /// <summary>
    /// Loads the composite scene.
    /// </summary>
    /// <returns></returns>
    public void LoadCompositeScene(string itemId)
    {
        IsLoadingCompositeScene = true;
        _sceneDocumentAvailable = false;
        // Prepared before the try block so the catch path can report this item as unavailable.
        var unavailableItemsId = new List<string>() { itemId };
        try
        {
            var filters = new Dictionary<ElementFilter.FilterCategory, List<string>>();
            filters.Add(ElementFilter.FilterCategory.ID, new List<string>() { itemId });
            filters.Add(ElementFilter.FilterCategory.FORCE_UPDATE, new List<string>() { "true" });
            filters.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>() { CatalogItemRequestType.SEARCH.ToString() });
            filters.Add(ElementFilter.FilterCategory.REQUEST_COMPOSITE_SOURCE, new List<string>() { "true" });
            var filterContainer = _catalogFilterFactory.Create(filters);

            _itemListRequester.Request(
                filterContainer,
                (items, unavailableIds) =>
                {
                    OnCompositeSceneDocumentReceived(items, unavailableIds);
                }
            );
        }
        catch(Exception e)
        {
            Logger.LogWarning("Could not request composite3D item.\n" + e.Message);
            // A request that throws is handled as if the item were reported unavailable, which
            // leads to the error path.
            OnCompositeSceneDocumentReceived(null, unavailableItemsId);
        }
    }

    /// <summary>
    /// Handles end of scene loading
    /// </summary>
    private void EndDocumentLoad()
    {
        // 3d Document is loaded 
        // Checks nodes uniqueness
        CheckSceneNodesUniqueness();

        // 3D part resources unloading
        Resources.UnloadUnusedAssets();

        // Asset bundles unloading
        AssetManager.GetInstance().UnloadAllRegisteredAssetBundles();
    }

    /// <summary>
    /// Launched when 3D composite document is available to load.
    /// </summary>
    /// <param name="items">The received catalog items.</param>
    /// <param name="unavailableItemsId">The identifiers of the unavailable items.</param>
    private void OnCompositeSceneDocumentReceived(List<ICatalogItem> items, List<string> unavailableItemsId)
    {
        bool isValidItem = false;
        // Only the first returned item is used, and it counts as valid only when it carries a
        // composite source.
        if(items != null && items.Count > 0 && items[0] != null)
        {
            _composite3DItem = items[0];
            isValidItem = _composite3DItem.CompositeSource != null;
        }

        if (!isValidItem)
        {
            Logger.LogError("No valid composite3D item received.\n");
            if (ScreenshoterManager.GetInstance() != null)
            {
                ScreenshoterManager.GetInstance().LogOutAndQuit(false);
            }
            else
            {
                NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Error retrieving composite3D! It may be corrupted or unavailable"), LORREDOR.UI.Interface.NotificationSkin.Basic);
            }
            return;
        }

        _sceneDocumentAvailable = true;

        if (_sessionInfo.Value.Project == Project.DISPLAY)
        {
            LORREDOR.UI.Interface.UIMainController.Instance.sceneInfo.Value = new LORREDOR.UI.Interface.SceneInfo() { name = _composite3DItem.Name };

            // In the DISPLAY project, reading waits for locales so that the progress popup text
            // can be localized.
            StartCoroutine(WaitForLocales(() =>
            {
                ReadCompositeDocument(_composite3DItem.CompositeSource, null, Vector3.zero);

                ShowLoadingPopup();
            }));
        }
        else
        {
            ReadCompositeDocument(_composite3DItem.CompositeSource, null, Vector3.zero);
        }
    }

    /// <summary>
    /// Because from display point of view 2D composite is a 2D guideline, this method does the same as LoadGuideline but without command synchronization
    /// </summary>
    /// <param name="compositeSource">The composite source</param>
    /// <param name="compositeItem">The composite item information</param>
    /// <param name="compositeLocalPos">The composite local pos.</param>
    public void ReadCompositeDocument(string compositeSource, Item compositeItem, Vector3 compositeLocalPos)
    {
        m_sceneLoadingStartTime = System.DateTime.UtcNow.Ticks;

        // An empty composite source has nothing to merge or read, so loading completes directly.
        if (string.IsNullOrEmpty(compositeSource))
        {
            CheckLoadingEnd();
            return;
        }

        Vector3 resetTranslateVector3 = Vector3.zero;

        // merge external document (2D front render manages 3D composites that way )
        // returns identifier resets for imported documents to be able to read them correctly
        MergeExternal3DDocument(ref compositeSource, ref resetTranslateVector3);

        LORREDOR.Displayer.Scene.Reader.Unity.SceneReader unitySceneReader = new LORREDOR.Displayer.Scene.Reader.Unity.SceneReader(compositeItem, compositeLocalPos, resetTranslateVector3);

        Logger.Log("Reading composite source\n");

        if (!unitySceneReader.Read(new LORREDOR.Displayer.Scene.Document.DocumentHandler(ref compositeSource)))
        {
            Logger.LogError("Composite source content errors !");
            NotificationFactory.NotificationController?.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.compositeContentsError"), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        CheckLoadingEnd();
    }

    /// <summary>
    /// Removes the specified xml node
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="nodePath"></param>
    private void RemoveXmlNode(XPathNavigator navigator, string nodePath)
    {
        // A missing node is not an error here, and any other failure is logged and swallowed, so
        // one bad path does not stop the remaining removals.
        try
        {
            navigator = navigator.SelectSingleNode(nodePath);
            if (navigator == null)
            {
                return;
            }

            navigator.DeleteSelf();
        }
        catch (Exception e)
        {
            Logger.LogError("Could not delete node " + nodePath + " from document source! " + e);
        }
    }

    /// <summary>
    /// Merges the external3d document.
    /// </summary>
    /// <param name="documentString">The document string.</param>
    /// <param name="resetTranslateVector3">The reset translate vector3.</param>
    /// <param name="nodesToRemove">Paths to xml nodes that must be removed from document before merging</param>
    /// <returns></returns>
    public void MergeExternal3DDocument(ref string documentString, ref Vector3 resetTranslateVector3, List<string> nodesToRemove = null)
    {
        XmlDocument compositeDocument = new XmlDocument();
        // Malformed XML makes LoadXml throw out of this method. Nothing here catches it.
        compositeDocument.LoadXml(documentString);

        XPathNavigator compositeNavigator = compositeDocument.CreateNavigator();

        if (nodesToRemove != null)
        {
            foreach (var nodePath in nodesToRemove)
            {
                // RemoveXmlNode moves only its own copy of the navigator reference, so
                // compositeNavigator stays at the document root for the next removal and for the
                // selection below.
                RemoveXmlNode(compositeNavigator, nodePath);
            }
        }

        compositeNavigator = compositeNavigator.SelectSingleNode("/Document/children");

        if (compositeNavigator != null)
        {
            Logger.Log("MergeExternal3DDocument");

            // check how many parents in composite
            if (compositeNavigator.SelectChildren(XPathNodeType.Element).Count == 1)
            {
                XPathNavigator current = compositeNavigator;
                current = compositeNavigator.SelectSingleNode("./*/@translate");
                Logger.Log("3D document has only one root item at : ( " + current.Value + " ). Resetting position to (0,0,0) for merge\n");
                resetTranslateVector3 = VectorUtils.ParseVector3(current.Value);
                current.SetValue("0,0,0");
            }

            // translate the node identifier of each item node
            Dictionary<int, int> translatedNodes = new Dictionary<int, int>();
            // Ids are reallocated before reading, so the merged items cannot collide with nodes
            // already registered in the scene. The table built here drives the reference rewrite
            // that follows.
            Translate3DDocumentNodeIdsUnity(compositeNavigator, translatedNodes);

            // parse all translated id of all item to change parentNodeId and attached nodes Ids
            if (translatedNodes.Count > 0)
            {
                TranslateReferencedNodeIdsUnity(compositeNavigator, translatedNodes);
            }

            // A fresh navigator at the document root is taken because compositeNavigator was moved
            // to /Document/children above.
            compositeNavigator = compositeDocument.CreateNavigator();

            // make importedDocument identifiers unique - if any 2d Guidelines are imported
            if (compositeNavigator != null)
            {
                var navSecondaryDocumentEntries = compositeNavigator.Select("//ImportedDocument[@documentFormat='Guideline2D']");

                if (navSecondaryDocumentEntries.Count > 0)
                {
                    Logger.Log("Found: " + navSecondaryDocumentEntries.Count + "  2D documents in 3D document to be merged\n");
                    var reallocatedG2dExternalIds = new Dictionary<G2dExternalIdInfo, string>();
                    while (navSecondaryDocumentEntries.MoveNext())
                    {
                        string sExtId = navSecondaryDocumentEntries.Current.GetAttribute("externalId", string.Empty);
                        if (string.IsNullOrEmpty(sExtId))
                        {
                            continue;
                        }
                        string sIdx = navSecondaryDocumentEntries.Current.GetAttribute("index", string.Empty);
                        if (!string.IsNullOrEmpty(sIdx))
                        {
                            // An embedded 2D document whose (externalId, index) pair is already
                            // loaded gets the next free index. For example, index "0" with "0" and
                            // "1" already loaded becomes "2". A non-numeric index makes int.Parse
                            // throw out of this method.
                            if (m_loadedG2dDocuments.ContainsKey(new G2dExternalIdInfo(sExtId, sIdx)))
                            {
                                string sNewIndex = (int.Parse(sIdx) + 1).ToString();
                                int indexCheckLoopCount = 10;
                                int currentCheckLoopCount = 0;
                                // At most 10 further indices are tried. If all of them are taken,
                                // the last one tried is kept and an error is logged.
                                while (m_loadedG2dDocuments.ContainsKey(new G2dExternalIdInfo(sExtId, sNewIndex)) && currentCheckLoopCount < indexCheckLoopCount)
                                {
                                    sNewIndex = (int.Parse(sNewIndex) + 1).ToString();
                                    currentCheckLoopCount++;
                                }

                                if(currentCheckLoopCount == indexCheckLoopCount)
                                {
                                    Logger.LogError($"Max loop count reached. Generated G2d external id: {sExtId}\n");
                                }

                                // The old index is read before SetValue, so the map key holds the
                                // old pair and the value holds the new index. Swapping these two
                                // lines would key the map by the new index.
                                navSecondaryDocumentEntries.Current.MoveToAttribute("index", string.Empty);
                                reallocatedG2dExternalIds.Add(new G2dExternalIdInfo(sExtId, navSecondaryDocumentEntries.Current.Value), sNewIndex);
                                navSecondaryDocumentEntries.Current.SetValue(sNewIndex);
                            }
                        }
                        else // No index attribute
                        {
                            // A missing index is treated as "0" and written into the document, so
                            // every entry has an index from here on.
                            sIdx = "0";
                            navSecondaryDocumentEntries.Current.CreateAttribute("", "index", "", sIdx);
                            if (m_loadedG2dDocuments.ContainsKey(new G2dExternalIdInfo(sExtId, sIdx)))
                            {
                                string sNewIndex = (int.Parse(sIdx) + 1).ToString();
                                int indexCheckLoopCount = 10;
                                int currentCheckLoopCount = 0;
                                while (m_loadedG2dDocuments.ContainsKey(new G2dExternalIdInfo(sExtId, sNewIndex)) && currentCheckLoopCount < indexCheckLoopCount)
                                {
                                    sNewIndex = (int.Parse(sNewIndex) + 1).ToString();
                                    currentCheckLoopCount++;
                                }

                                if (currentCheckLoopCount == indexCheckLoopCount)
                                {
                                    Logger.LogError($"Max loop count reached. Generated G2d external id: {sExtId}\n");
                                }

                                navSecondaryDocumentEntries.Current.MoveToAttribute("index", string.Empty);
                                reallocatedG2dExternalIds.Add(new G2dExternalIdInfo(sExtId, navSecondaryDocumentEntries.Current.Value), sNewIndex);
                                navSecondaryDocumentEntries.Current.SetValue(sNewIndex);
                            }
                        }
                    }

                    if (reallocatedG2dExternalIds.Count > 0)
                    {
                        compositeNavigator = compositeDocument.CreateNavigator();
                        // Second pass: Guideline and Furniture elements that refer to a
                        // reallocated (externalId, index) pair get the new index, so they still
                        // point at their renumbered embedded document. Elements without an index
                        // receive index "0" here even when nothing matches.
                        navSecondaryDocumentEntries = compositeNavigator.Select("//Guideline | //Furniture");
                        if (navSecondaryDocumentEntries.Count > 0)
                        {
                            while (navSecondaryDocumentEntries.MoveNext())
                            {
                                string sOldExtId = navSecondaryDocumentEntries.Current.GetAttribute("externalId", string.Empty);
                                string sOldIdx = navSecondaryDocumentEntries.Current.GetAttribute("index", string.Empty);

                                if (string.IsNullOrEmpty(sOldIdx))
                                {
                                    sOldIdx = "0";
                                    navSecondaryDocumentEntries.Current.CreateAttribute("", "index", "", sOldIdx);
                                }

                                string newIndex = null;
                                if (reallocatedG2dExternalIds.TryGetValue(new G2dExternalIdInfo(sOldExtId, sOldIdx), out newIndex))
                                {
                                    navSecondaryDocumentEntries.Current.MoveToAttribute("index", string.Empty);
                                    navSecondaryDocumentEntries.Current.SetValue(newIndex);
                                }
                            }
                        }
                    }
                }
            }

            // The document string is replaced only when /Document/children exists. Otherwise the
            // caller's string is returned unchanged, including any nodes that nodesToRemove would
            // have deleted.
            documentString = compositeDocument.OuterXml;
        }
        else
        {
            Logger.LogCritical("MergeExternal3DDocument:: Cannot find Document node in XML " + documentString);
        }
    }

    /// <summary>
    /// Translates all the composite 3d node ids to new ids and keeps trace in dictionnary
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="translatedNodes"></param>
    private void Translate3DDocumentNodeIdsUnity(XPathNavigator navigator, Dictionary<int, int> translatedNodes)
    {
        // Walks one level at a time: it selects the internalId of each element directly under the
        // given navigator, gives it a fresh scene id, then recurses into that element's "children"
        // element. With a max of 41, an item with internalId "5" becomes "42", and the table
        // records 5 -> 42. If two items share an old id, the later one's mapping wins in the
        // table.
        XPathNodeIterator iter = navigator.Select("./*/@internalId");

        if (iter.Count > 0)
        {
            while (iter.MoveNext())
            {
                string previousValue = iter.Current.Value;
                int previousValueAsInt = -1;

                if (int.TryParse(previousValue, out previousValueAsInt))
                {
                    int newValue = AllocateNewNodeId();
                    iter.Current.SetValue(newValue.ToString());
                    translatedNodes[previousValueAsInt] = newValue;
                }
                else
                {
                    Logger.LogError("Unable to parse internalId : " + previousValue + "\n");
                }

                // Moves from the attribute back up to its owning element, because the nested
                // "children" element belongs to the element and not to the attribute.
                iter.Current.MoveToParent();
                XPathNavigator children = iter.Current.SelectSingleNode("children");

                if (children != null)
                {
                    Translate3DDocumentNodeIdsUnity(children, translatedNodes);
                }
            }
        }
        else
        {
            Logger.LogError("Unable to find internalId on item nodes\n");
        }
    }

    /// <summary>
    /// Translates the referenced nodeIds to new values using a translation table
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="translatedNodes"></param>
    private void TranslateReferencedNodeIdsUnity(XPathNavigator navigator, Dictionary<int, int> translatedNodes)
    {
        // change all attachedNodeId
        TranslateReferencedNodeIds(navigator.Select("//*/@attachedNodeId"), translatedNodes);

        // change all parentNodeId
        TranslateReferencedNodeIds(navigator.Select("//*/@parentNodeId"), translatedNodes);

        // change all parentId attributes
        TranslateReferencedNodeIds(navigator.Select("//*/@parentId"), translatedNodes);

        // change all IDs in SelectionGroup nodes
        TranslateReferencedNodeIds(navigator.Select("//*/SelectionGroup/nodesList"), translatedNodes);
    }

    private void TranslateReferencedNodeIds(XPathNodeIterator nodes, Dictionary<int, int> translatedNodes)
    {
        if (nodes == null)
            return;

        while (nodes.MoveNext())
        {
            string previousValue = nodes.Current.Value;
            int previousValueAsInt = -1;
            if (!string.IsNullOrEmpty(previousValue))
            {
                // Check with multiple ids
                string[] splittedValue = previousValue.Split(';');

                if ((splittedValue != null) && (splittedValue.Length > 0))
                {
                    for (int i = 0; i < splittedValue.Length; i++)
                    {
                        int val = -1;
                        if (int.TryParse(splittedValue[i], out val))
                        {
                            int newValue = -1;
                            if (translatedNodes.TryGetValue(val, out newValue))
                                splittedValue[i] = newValue.ToString();
                        }
                    }

                    // The joined value is written back even when no part changed, so separators
                    // and part order are preserved.
                    string result = string.Join(";", splittedValue);
                    nodes.Current.SetValue(result);
                }
                else		// Single id
                {
                    if (int.TryParse(nodes.Current.Value, out previousValueAsInt))
                    {
                        int newValue = -1;
                        if (translatedNodes.TryGetValue(previousValueAsInt, out newValue))
                            nodes.Current.SetValue(newValue.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the 2d document associated to an id contained in the 2d 
    /// guideline that is loaded by the 3d compositing
    /// </summary>
    /// <param name="sId">Identifier for the 2d guideline essency</param>
    /// <param name="sIndex">Index of the 2d guideline</param>
    /// <returns>2D document to be integrated into the current source docuemnt as second document</returns>
    public XmlNode GetGuideline2dDocument(string sId, string sIndex)
    {
        // Each successful lookup adds a reference, so every caller that receives a document owns
        // one reference and must balance it with ReleaseGuideline2dDocument.
        LORREDOR.Displayer.Resources.G2dDocumentResource res = null;
        m_loadedG2dDocuments.TryGetValue(new G2dExternalIdInfo(sId, sIndex), out res);

        if (res != null)
        {
            res.AddReference();

            return res.documentNode;
        }
        return null;
    }

    /// <summary>
    /// When u load a 3D referencing a 2D is done using 2D ref count to 
    /// ensure multiple instances are handled correctly like an ASSET
    /// use this function to counter the 'GetGuideline2dDocument' AddReference()
    /// </summary>
    /// <param name="sId">Identifier for the 2d guideline</param>
    /// <param name="sIndex">Index of the 2d guideline</param>
    public void ReleaseGuideline2dDocument(string sId, string sIndex)
    {
        LORREDOR.Displayer.Resources.G2dDocumentResource res = null;
        if (m_loadedG2dDocuments.TryGetValue(new G2dExternalIdInfo(sId, sIndex), out res))
        {
            if (res != null)
            {
                res.RemoveReference();

                // The entry is dropped once its count reaches zero, and later lookups of the same
                // pair return null until it is registered again.
                if (res.GetReferencesCount() == 0)
                {
                    Logger.Log("Destroyed G2d doc : " + sId + "\n");
                    m_loadedG2dDocuments.Remove(new G2dExternalIdInfo(sId, sIndex));
                }
            }
        }
    }

    /// <summary>
    /// Keep track of 2D guidelines as ids and match with ref count
    /// </summary>
    /// <param name="sId">Identifier for 2d document</param>
    /// <param name="xmlNode">The 2D document</param>
    /// <param name="saveInSceneDocument">Whether 2D guideline should be saved in 3D guideline scene document or not.</param>
    public void RegisterGuideline2dDocument(string sId, string sIndex, XmlNode xmlNode, bool saveInSceneDocument)
    {
        LORREDOR.Displayer.Resources.G2dDocumentResource res = null;
        // Registering an existing pair replaces the document and its save flag, and it also counts
        // as one more reference.
        if (m_loadedG2dDocuments.TryGetValue(new G2dExternalIdInfo(sId, sIndex), out res))
        {
            // the 2d document is already registered, update source and ref count
            Logger.Log("Guideline 2d : " + sId + ", " + sIndex + " is already registered! Replacing...\n");
            res.documentNode = xmlNode;
            res.saveInSceneDocument = saveInSceneDocument;
            res.AddReference();
        }
        else
        {
            // new 2d document, register it
            Logger.Log("Add G2d doc : " + sId + " index : " + sIndex + "\n");
            m_loadedG2dDocuments.Add(new G2dExternalIdInfo(sId, sIndex), new LORREDOR.Displayer.Resources.G2dDocumentResource(xmlNode, saveInSceneDocument));
        }
    }

    public Dictionary<G2dExternalIdInfo, LORREDOR.Displayer.Resources.G2dDocumentResource> GetAllGuideline2dDocuments()
    {
        return m_loadedG2dDocuments;
    }

    /// <summary>
    /// The external identifier of a 2d guideline document
    /// </summary>
    public class G2dExternalIdInfo : IEquatable<G2dExternalIdInfo>
    {
        public string externalId { get; private set; }

        public string index { get; private set; }

        public G2dExternalIdInfo(string externalId, string index)
        {
            this.externalId = externalId;
            this.index = index;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            G2dExternalIdInfo g2dDocKeys = obj as G2dExternalIdInfo;
            if (g2dDocKeys == null)
            {
                return false;
            }
            else
            {
                return Equals(g2dDocKeys);
            }
        }

        public bool Equals(G2dExternalIdInfo other)
        {
            return (this.externalId == other.externalId)
                && (this.index == other.index);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap around instead of throwing when the build
            // checks overflow. The hash is ((13*7 + h(externalId))*7 + h(index)), so swapping the
            // two strings gives a different hash.
            unchecked
            {
                int hash = 13;
                hash = (hash * 7) + externalId.GetHashCode();
                hash = (hash * 7) + index.GetHashCode();
                return hash;
            }
        }
    }

    /// <summary>
    /// Notifies the manager that callbacks should be called regarding current loading state.
    /// </summary>
    public void CheckLoadingEnd()
    {
        // Loading completes only when no nodes are pending. Composite loading is checked before
        // guideline loading, and with neither flag set only the post-load cleanup runs. Each call
        // made while the count is zero starts the matching completion path again.
        if (m_nodesToLoadCount == 0)
        {
            // we are loading a composite from builder from catalog
            if (IsLoadingCompositeScene)
            {
                StartCoroutine(OnCompositeSceneLoaded());
            }
            // we are loading nodes from web server
            else if (IsLoadingGuidelineScene)
            {
                StartCoroutine(OnGuidelineSceneLoaded());
            }
            else
            {
                EndDocumentLoad();
            }
        }
    }

    /// <summary>
    /// Obtains a node by its unique identifier
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns></returns>
    public Node GetNode(int id)
    {
        Node resNode = null;
        if (!m_registeredNodes.TryGetValue(id, out resNode))
        {
            Logger.LogError("Unable to find node with id : " + id + "\n");
        }
        return resNode;
    }

    /// <summary>
    /// Gets the registered root node.
    /// </summary>
    /// <returns></returns>
    public Node GetRootNode()
    {
        return GetNode(-1);
    }

    /// <summary>
    /// Gets the registered nodes.
    /// </summary>
    /// <returns>A list of nodes</returns>
    public List<Node> GetAllNodes()
    {
        return new List<Node>(m_registeredNodes.Values);
    }

    /// <summary>
    /// Allocates a new node identifier that should be unused in scene
    /// </summary>
    /// <returns>The id</returns>
    private int AllocateNewNodeId()
    {
        // Scans upward from the highest id seen so far and returns the first id not in
        // m_registeredNodes. For example, with a max of 41 and 42 already taken, it returns 43 and
        // 43 becomes the new max. Ids that UnregisterNode frees below the max are not reused until
        // the counter wraps.
        int newId = m_maxRegisteredNodeId;
        do
        {
            ++newId;
            // The scan has come back to its start, so every id in the wrapped range is taken; -1
            // is returned as the failure value.
            if (newId == m_maxRegisteredNodeId)
            {
                Logger.LogError("Unable to found a free node id. max registered node id : " + m_maxRegisteredNodeId + "\n");
                return -1;
            }
            // Wraps to 0 rather than going negative, so int.MaxValue is never handed out. After a
            // wrap only ids from 0 upward are tried.
            if (newId >= int.MaxValue)
            {
                newId = 0;
            }
        } while (m_registeredNodes.ContainsKey(newId));

        m_maxRegisteredNodeId = newId;

        return newId;
    }

    /// <summary>
    /// Registers the specified new node on scene
    /// </summary>
    /// <returns>Executes an action when a node change of visibility</returns>
    public void RegisterNewNode(Node node)
    {
        int allocatedNodeId = AllocateNewNodeId();
        node.m_id = allocatedNodeId;
        // The node's name mirrors its id, so renumbered nodes are renamed too.
        node.name = allocatedNodeId.ToString();
        m_registeredNodes.Add(allocatedNodeId, node);
        node.VisibilityChange += OnNodeVisibilityChange;
    }

    /// <summary>
    /// Method for executing verification for hidden nodes.
    /// </summary>
    public void OnNodeVisibilityChange()
    {
        _needToCheckForHiddenNodes = true;
    }

    /// <summary>
    /// Registers the specified node on scene
    /// </summary>
    /// <param name="node">The node.</param>
    public void RegisterNode(Node node)
    {
        // A duplicate id is given a fresh id instead of being dropped. The old id is mapped to the
        // new one so that references read later can be redirected through
        // TryGetDuplicatedNodeIdNewId. If an id is duplicated several times, only the last new id
        // is kept.
        if (m_registeredNodes.ContainsKey(node.m_id))
        {
            if (!m_hasNodeUIDUniquenessErrors)
            {
                m_hasNodeUIDUniquenessErrors = true;
                Logger.LogError("*** DUPLICATED NODE UIDs IN SCENE ! ***\n");
            }
            // Be aware that the earlier approach at this stage was to
            // assing a new unique ID to the node based on MaxNodeId+1
            // MaxNodeId value is supposed to be hold the highest values 
            // of a node being decoded in the XML. theoritically we do not
            // need to register new node unique ids like I did but this was easier
            // as using ++MaxNodeId line since with the current solution we need to 
            // keep track of all duplicated ids and guarentee consistency between the two
            // with the additional step of renaming the duplicated child in hierarchy.  
            int dupplicatedNodeId = node.m_id;
            RegisterNewNode(node);

            Logger.LogError("[RegisterNode] Node " + dupplicatedNodeId + " already registered in scene! Registered as new node : " + node.m_id + "\n", node);

            if (m_duplicatedNodeIdsNewIds.ContainsKey(dupplicatedNodeId))
            {
                m_duplicatedNodeIdsNewIds[dupplicatedNodeId] = node.m_id;
            }
            else
            {
                m_duplicatedNodeIdsNewIds.Add(dupplicatedNodeId, node.m_id);
            }

            return;
        }

        m_registeredNodes.Add(node.m_id, node);
        // Tracking the highest id read lets later allocations start above every id loaded from the
        // document.
        if (m_maxRegisteredNodeId < node.m_id)
        {
            m_maxRegisteredNodeId = node.m_id;
        }
        node.VisibilityChange += OnNodeVisibilityChange;
    }

    /// <summary>
    /// Unregisters the specified node from scene
    /// </summary>
    /// <param name="node">The node.</param>
    public void UnregisterNode(Node node)
    {
        // m_maxRegisteredNodeId is not lowered, so a freed id is only reused after the allocator
        // wraps around.
        if (m_registeredNodes.ContainsKey(node.m_id))
        {
            m_registeredNodes.Remove(node.m_id);
        }
        node.VisibilityChange -= OnNodeVisibilityChange;
    }

    /// <summary>
    /// Returns true if scene's node id uniqueness problem was duplicated node ids
    /// in this case returns the new id associated.
    /// </summary>
    /// <param name="duplicatedId">The initial duplicated id from XML file</param>
    /// <param name="newId">The new id assigned in the case of duplicated id found in the scene</param>
    /// <returns></returns>
    public bool TryGetDuplicatedNodeIdNewId(int duplicatedId, out int newId)
    {
        return m_duplicatedNodeIdsNewIds.TryGetValue(duplicatedId, out newId);
    }

    /// <summary>
    /// Checks the uniqueness of the scene nodes. Scene is altered if some default are found.
    /// </summary>
    /// <returns>False if scene contained non unique nodes. True if no issues were found</returns>
    private bool CheckSceneNodesUniqueness()
    {
        // Runs over the root's tree, so nodes that are registered but not under the root are not
        // checked.
        m_hasNodeUIDUniquenessErrors = !CheckSceneNodesUniquenessRecursively(GetRootNode(), new List<int>());
        return !m_hasNodeUIDUniquenessErrors;
    }

    /// <summary>
    /// Checks the uniqueness of the scene nodes recursively using a list identifiers already metioned in document that is recursively updated
    /// </summary>
    /// <param name="node">The current node to be checked</param>
    /// <param name="foundNodeIds">The list of scene node identifiers already found</param>
    /// <returns>False in case errors were found and scene altered to prevent non unique node identifier use</returns>
    private bool CheckSceneNodesUniquenessRecursively(Node node, List<int> foundNodeIds)
    {
        bool bCheckIsUnique = true;

        // DummyLibItem ids are never recorded, so they never count as already taken for nodes
        // visited later. Each Contains call scans the list, so the check grows with the square of
        // the node count.
        if (!foundNodeIds.Contains(node.m_id))
        {
            if (!(node is DummyLibItem))
                foundNodeIds.Add(node.m_id);
        }
        else
        {
            Logger.LogError("[CheckNodeUniqueness] Node type : " + node.GetType() + "  name : " + node.name + "  id : " + node.m_id + " already exists in the scene. Registering as a new node\n", node);
            bCheckIsUnique = false;
            // Be aware that the earlier approach at this stage was to
            // assing a new unique ID to the node based on MaxNodeId+1
            // MaxNodeId value is supposed to be hold the highest values 
            // of a node being decoded in the XML. theoritically we do not
            // need to register new node unique ids like I did but this was easier
            // as using ++MaxNodeId line since with the current solution we need to 
            // keep track of all duplicated ids and guarentee consistency between the two
            // with the additional step of renaming the duplicated child in hierarchy.  
            RegisterNewNode(node);
            if (!foundNodeIds.Contains(node.m_id))
            {
                Logger.Log("Registered new node id : " + node.m_id + "\n", node);
                foundNodeIds.Add(node.m_id);
            }
            else
            {
                Logger.LogError("Unable to find a unique id for node : " + node.m_id + "\n", node);
            }
        }

        List<Node> children = node.Children;
        for (int i = 0; i < children.Count; ++i)
        {
            if (!CheckSceneNodesUniquenessRecursively(children[i], foundNodeIds))
            {
                bCheckIsUnique = false;
            }
        }
        return bCheckIsUnique;
    }

    /// <summary>
    /// Last item loaded
    /// </summary>
    public void OnItemLoaded(Item item, bool success)
    {
        m_loadedItemFullCount++;

        // Compared before the decrement below, so this matches only while nothing has been counted
        // down yet, which is the first item to report.
        if (NodesToLoadCount == m_sceneNodesCount)
        {
            Logger.Log("First item loaded - Time : " + Time.time + "\n", Logger.DebugMask.Performances);
        }

        // Stand-alone items count down whether or not they loaded. Composite parts count down only
        // on failure, and a Composite3dItem itself never counts down here. m_loadedItemFullCount
        // counts every report, whatever its kind.
        if (IsLoadingAnyScene && !item.Model.IsCompositePart && !(item is Composite3dItem))
        {
            --NodesToLoadCount;
        }
        else if (IsLoadingAnyScene && item.Model.IsCompositePart && !success)
        {
            --NodesToLoadCount;
        }
    }

    /// <summary>
    /// Gets or sets the nodes to load count.
    /// </summary>
    /// <value>The nodes to load count.</value>
    public int NodesToLoadCount
    {
        get { return m_nodesToLoadCount; }
        // Every assignment re-checks loading completion, so the assignment that brings the count
        // to zero is what finishes a load. A negative value is logged and clamped to 0, which then
        // also counts as finished.
        set
        {
            m_nodesToLoadCount = value;
            Logger.Log("+++++++++++++++++++++++++++++++++++ nodes to load " + m_nodesToLoadCount, Logger.DebugMask.Item);

            if (m_nodesToLoadCount < 0)
            {
                Logger.LogError("Invalid node to load count : " + m_nodesToLoadCount + "\n");
                m_nodesToLoadCount = 0;
            }
            // Every change to the pending count refreshes the screenshot countdown with 300, so it
            // keeps running only while items are still arriving.
            ScreenshoterManager.GetInstance()?.ForceQuitCountdown?.Update(300, "From NodesToLoadCount");
            CheckLoadingEnd();
        }
    }

    /// <summary>
    /// Called after all nodes of guideline are loaded and instanciated
    /// </summary>
    private System.Collections.IEnumerator OnGuidelineSceneLoaded()
    {
        // Two end-of-frame waits come before any flag is cleared or any callback runs.
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        // IsImportingGuidelineScene is true only while IsLoadingGuidelineScene is true, so the
        // imported id has to be cleared before that flag is reset, or it would never be cleared.
        if (IsImportingGuidelineScene)
        {
            ImportedGuidelineId = string.Empty;
        }

        if (IsLoadingGuidelineScene)
        {
            IsLoadingGuidelineScene = false;
        }

        if (GuidelineManager.GetInstance() != null && LORREDOR.UI.Interface.UIMainController.Instance.LibraryController != null)
        {
            LORREDOR.UI.Interface.UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
        }

        // Ticks are 100 ns each: dividing by 10000 gives whole milliseconds, and then by 1000.0f
        // gives seconds. For example, 25,000,000 ticks gives 2500 ms, which is 2.5 s.
        Logger.Log("### SCENE LOADING TIME : " + (((System.DateTime.UtcNow.Ticks - m_sceneLoadingStartTime)) / 10000 / 1000.0f) + " ###\n");

        // Allow the device to sleep again.
        _applicationFocusController.EnableSleepWhenFocusLost = true;

        // Items-loaded listeners run first. Fully-loaded listeners run two frames later, and only
        // then is the popup hidden and the post-load cleanup done.
        if (m_onSceneItemsLoadedCallback != null)
        {
            m_onSceneItemsLoadedCallback(true);
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (_onGuidelineFullyLoadedCallback != null)
        {
            _onGuidelineFullyLoadedCallback(true);
        }

        HideLoadingPopup();
        
        // Node uniqueness is checked here, after every node has registered, and asset unloading
        // follows.
        EndDocumentLoad();
    }

    /// <summary>
    /// Invoked when 3D composite source load is finished
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator OnCompositeSceneLoaded()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        if (m_onSceneItemsLoadedCallback != null)
        {
            m_onSceneItemsLoadedCallback(true);
        }

        // The flag is reset only after the items-loaded callback, so listeners still see
        // IsLoadingCompositeScene as true.
        IsLoadingCompositeScene = false;

        HideLoadingPopup();

        Logger.Log("### COMPOSITE LOADING TIME : " + (((System.DateTime.UtcNow.Ticks - m_sceneLoadingStartTime)) / 10000 / 1000.0f) + " ###\n");

        // Allow the device to sleep again.
        _applicationFocusController.EnableSleepWhenFocusLost = true;
        
        yield return new WaitForEndOfFrame();

        EndDocumentLoad();
    }

    /// <summary>
    /// Determines whether any of the current selection can help to build a Composite 3d item
    /// </summary>
    /// <returns>True if selection is valid</returns>
    private bool IsSelectionValidForCompositeExport()
    {
        var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
        if (selectedNodes.Count == 0)
        {
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.compositeExport.nothingSelectedMessage", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
            return false;
        }

        for (int i = 0; i < selectedNodes.Count; ++i)
        {
            if(!IsNodeValidForCompositeExport(selectedNodes[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Determines whether node cane be exported as part of a composite3d or not
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private bool IsNodeValidForCompositeExport(Node node)
    {
        // A 2D item anywhere in the selected subtree rejects the whole export, and the user is
        // notified.
        if(node is G2dItem)
        {
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.compositeExport.guideline2DNotValid", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
            return false;
        }

        var nodeChildren = node.Children;
        for (int i = 0; i < nodeChildren.Count; ++i)
        {
            if (!IsNodeValidForCompositeExport(nodeChildren[i]))
            {
                return false;
            }
        }

        return true;
    }

    public void SaveSelectionAsComposite()
    {
        if (!IsSelectionValidForCompositeExport())
        {
            // Notification display is handled inside IsSelectionValidForCompositeExport
            return;
        }

        var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;

        // Order matters: nodes are detached to world space, recentered, counted and written, and
        // then restored. Restoring comes before the write result is checked, so the scene returns
        // to its layout even when writing fails.
        ReparentNodesAndSavePositions(
            selectedNodes,
            out List<Vector3> positions,
            out Dictionary<Transform, Transform> parents,
            out Quaternion rootRotation);

        Node.RecenterItems(ref selectedNodes);

        int selectedItemsCount = GetItemsCount(selectedNodes, false, true);

        var sceneWriter = new LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter(LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter.Mode.ExportComposite, selectedNodes, selectedItemsCount);

        bool writeSuccess = sceneWriter.Write();
        
        RestoreNodesOriginalPositionAndParent(ref selectedNodes, positions, parents, rootRotation);

        if (writeSuccess && sceneWriter.GetAllDocuments().TryGetValue(LORREDOR.Displayer.Scene.Writer.DataFormat.Xml, out string xmlSource))
        {
            _compositeExporter.Value.Export(xmlSource, OpenCompositeUrl);
        }
        else
        {
            Logger.LogError("Error while writing 3D composite document!\n");
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.compositeExport.documentWritingError", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
    }

    /// <summary>
    /// Opens the item sheet from given url.
    /// </summary>
    /// <param name="url">The composite sheet url.</param>
    private void OpenCompositeUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            Logger.LogError("composite url received is null or empty.");
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.CannotOpenItemSheet", 5), LORREDOR.UI.Interface.NotificationSkin.Basic);
            
            return;
        }

        try
        {
            if (_sessionInfo.Value.UseLORREDORDisplay)
            {
                if (!_brideBex.Value.OpenUrl(url))
                {
                    NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.displayApp.NotFoundWhenCheckingItemSheet"), LORREDOR.UI.Interface.NotificationSkin.Basic);
                }
            }
            else
            {
                // UseShellExecute must be true for a URL to open through the desktop under .NET,
                // where it defaults to false.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });   // handed to the desktop, as under Mono
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to open composite url : " + url + "\n" + e);
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.CannotOpenItemSheet", 5), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
    }

    private void ReparentNodesAndSavePositions(List<Node> elements, out List<Vector3> positions, out Dictionary<Transform, Transform> parents, out Quaternion rootRotation)
    {
        positions = new List<Vector3>(elements.Count);
        parents = new Dictionary<Transform, Transform>(elements.Count);

        // elements must not be empty. IsSelectionValidForCompositeExport guarantees at least one
        // selected node.
        rootRotation = elements[0].Transform.localRotation;

        for (int i = 0; i < elements.Count; ++i)
        {
            var node = elements[i];
            positions.Add(node.Transform.position);
            parents.Add(node.Transform, node.Transform.parent);

            // Passing true keeps the world pose while detaching, so the saved world positions
            // still describe where each node sits.
            node.Transform.SetParent(null, true);
        }
    }

    private void RestoreNodesOriginalPositionAndParent(ref List<Node> elements, List<Vector3> positions, Dictionary<Transform, Transform> parents, Quaternion rootRotation)
    {
        for (int i = 0; i < elements.Count; ++i)
        {
            var node = elements[i];
            // The parent is restored before the world position, so the node lands at its saved
            // spot whatever the parent's transform is. Rotation is restored only for a single
            // selected node.
            node.Transform.parent = parents[node.Transform];
            node.Transform.position = positions[i];
        }

        if (elements.Count == 1)
        {
            elements[0].Transform.localRotation = rootRotation;
        }
    }

    /// <summary>
    /// Registers OnGuidelineSaved callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void AddOnGuidelineSavedCallback(Action<bool> callback)
    {
        if (m_onGuidelineSavedCallback != null)
        {
            m_onGuidelineSavedCallback += callback;
        }
        else
        {
            m_onGuidelineSavedCallback = callback;
        }
    }

    /// <summary>
    /// Unregisters the OnGuidelineSaved callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void RemoveOnGuidelineSavedCallback(Action<bool> callback)
    {
        if (m_onGuidelineSavedCallback != null)
        {
            m_onGuidelineSavedCallback -= callback;
        }
    }

    /// <summary>
    /// Gets or sets the scene nodes count.
    /// </summary>
    /// <value>The scene nodes count.</value>
    public int SceneNodesCount
    {
        get { return m_sceneNodesCount; }
        set { m_sceneNodesCount = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the floor is visible.
    /// </summary>
    /// <value><c>true</c> if this instance is floor visible; otherwise, <c>false</c>.</value>
    public bool IsFloorVisible
    {
        set { m_floorItem.IsVisible = value; }
        get { return m_floorItem.IsVisible; }
    }

    /// <summary>
    /// Scene writer wrapper that produces full scene documents from nodes and items and ressources
    /// </summary>
    /// <param name="itemsToSaveCount">Items count.</param>
    /// <returns>The scene documents by data format.</returns>
    public IReadOnlyDictionary<LORREDOR.Displayer.Scene.Writer.DataFormat, string> WriteScene(int itemsToSaveCount)
    {
        // On a failed write an empty dictionary is returned rather than null, so callers'
        // TryGetValue simply fails.
        IReadOnlyDictionary<LORREDOR.Displayer.Scene.Writer.DataFormat, string> sceneSources = new Dictionary<LORREDOR.Displayer.Scene.Writer.DataFormat, string>();

        // This check may renumber nodes before writing, so the written document always carries the
        // fixed ids.
        if (!CheckSceneNodesUniqueness())
        {
            Logger.LogCritical("** HARMLESS error ** Nodes with same UIDs fixed before guideline save\n");
        }
        
        LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter unitySceneWriter = null;
        if (_sessionInfo.Value.GuidelineContext)
        {
            unitySceneWriter = new LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter(LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter.Mode.SaveGuideline, null, itemsToSaveCount);
        }
        else
        {
            unitySceneWriter = new LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter(LORREDOR.Displayer.Scene.Writer.Unity.SceneWriter.Mode.SaveComposite, null, itemsToSaveCount);
        }

        if (unitySceneWriter.Write())
        {
            sceneSources = unitySceneWriter.GetAllDocuments();
        }
        else
        {
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.saveScene.sceneDocument", 2), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        return sceneSources;
    }

    /// <summary>
    /// Save this instance.
    /// </summary>
    public void Save()
    {
        if (CanSave)
        {
            // Set before branching and checked by CanSave, which blocks a second save. Every save
            // path has to clear it: the empty-document branch here and both saved handlers.
            m_isSaving = true;

            if (_sessionInfo.Value.GuidelineContext)
            {
                SaveGuideline();
            }
            else
            {
                SaveComposite();
            }
        }
    }

    /// <summary>
    /// Saves scene while in Composite mode
    /// </summary>
    private void SaveComposite()
    {
        var rootNode = GetRootNode();

        // Children are recentered around the root before the composite document is generated.
        rootNode.RecenterChildren(true);

        // Saving goes ahead only when an XML document was produced. Otherwise the saving flag is
        // cleared here because no handler will run.
        if (GenerateSceneSources().TryGetValue(LORREDOR.Displayer.Scene.Writer.DataFormat.Xml, out string documentXmlToSave) && !string.IsNullOrEmpty(documentXmlToSave))
        {
            m_currentNotification = NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataLoading("guideline.3d.notification.saving"), LORREDOR.UI.Interface.NotificationSkin.Loading);
            try
            {
                _sceneSourceSaver.Value.Save(_sessionInfo.Value.ElementId, documentXmlToSave, OnCompositeSaved, SourceSaverRequestType.COMPOSITE, null);
            }
            catch (Exception e)
            {
                Logger.LogError("Failed to save source of composite scene " + _sessionInfo.Value.ElementId + ". Source xml:\n" + documentXmlToSave + "\n" + e);
                OnCompositeSaved(false);
            }
        }
        else
        {
            Logger.LogError("Composite document is empty or undefined\n");
            m_isSaving = false;
        }
    }

    /// <summary>
    /// Sets scene as saved or alerts of error while saving
    /// </summary>
    /// <param name="success"></param>
    private void OnCompositeSaved(bool success)
    {
        // The Unity object check is false both for no notification and for one already destroyed.
        if (m_currentNotification)
        {
            GameObject.Destroy(m_currentNotification.gameObject);
        }

        if (success)
        {
            CommandManager.GetInstance().FlushCommandLog(false);
            CommandManager.GetInstance().IsSceneAltered = false;
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Info, "guideline.3d.notification.saved", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        else
        {
            Logger.LogError("Error while saving 3D composite item document\n");
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error,"guideline.3d.notification.saveError", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        m_isSaving = false;
    }

    private void SaveGuideline()
    {
        m_currentNotification = NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataLoading("guideline.3d.notification.saving", false), LORREDOR.UI.Interface.NotificationSkin.Loading);

        StartCoroutine(StartSavingGuideline());
    }
    /// <summary>
    /// Saves the current guideline.
    /// </summary>
    private System.Collections.IEnumerator StartSavingGuideline()
    {
        // Two frames pass between showing the saving notification and generating the scene on this
        // coroutine.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        var sceneSources = GenerateSceneSources();
        if (sceneSources.TryGetValue(LORREDOR.Displayer.Scene.Writer.DataFormat.JSon, out string documentJsonToSave) && !string.IsNullOrEmpty(documentJsonToSave))
        {
            if (Application.isEditor)
            {
                Logger.Log("JSON serialization:\n" + documentJsonToSave);
            }
        }
        else
        {
            // A missing JSON document is logged as an error only in V5 sessions. The XML document
            // is saved either way.
            if (_sessionInfo.Value.IsV5)
            {
                Logger.LogError("JSON serialization failed");
            }
        }

        if (sceneSources.TryGetValue(LORREDOR.Displayer.Scene.Writer.DataFormat.Xml, out string documentXmlToSave) && !string.IsNullOrEmpty(documentXmlToSave))
        {
            if (Application.isEditor)
            {
                Logger.Log("Scene XML document characters count : " + documentXmlToSave.Length + " :\n" + documentXmlToSave);
            }
        }
        else
        {
            Logger.LogError("XML serialization failed");
        }

        try
        {
            // The XML document is passed to the saver even when it is null.
            _sceneSourceSaver.Value.Save(_sessionInfo.Value.ElementId, documentXmlToSave, OnGuidelineSaved, SourceSaverRequestType.GUIDELINE, documentJsonToSave);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not save the 3d guideline source.\n" + e.Message);
            OnGuidelineSaved(false);
        }
    }

    /// <summary>
    /// Destroys the currently displayed notification, if any.
    /// </summary>
    private void DestroyCurrentNotification()
    {
        if (m_currentNotification)
        {
            GameObject.Destroy(m_currentNotification.gameObject);
        }
    }

    /// <summary>
    /// Handles guideline save response
    /// </summary>
    private void OnGuidelineSaved(bool success)
    {
        DestroyCurrentNotification();

        if(success)
        {
            // After a successful save the local backup is deleted. After a failed one it is
            // written, so unsaved work survives the failure.
            if (UseGuidelineBackup)
            {
                _guidelineBackup.Value.DeleteBackupFile();
            }
            CommandManager.GetInstance().FlushCommandLog(false);
            CommandManager.GetInstance().IsSceneAltered = false;
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Info, "guideline.3d.notification.saved", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        else
        {
            if (UseGuidelineBackup)
            {
                _guidelineBackup.Value.Save();
            }
            NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.saveError", 3), LORREDOR.UI.Interface.NotificationSkin.Basic);
        }
        m_isSaving = false;

        // Listeners run after m_isSaving is cleared, so they may start another save.
        m_onGuidelineSavedCallback?.Invoke(success);
    }

    /// <summary>
    /// Gets the number of scene items in the given list
    /// </summary>
    /// <returns></returns>
    public int GetItemsCount(List<Node> nodes, bool countDeletedNodes, bool countVisibleNodesOnly)
    {
        int itemsCount = 0;
        for (int i = 0; i < nodes.Count; ++i)
        {
            int nodeItemsCount = 0;
            nodes[i].GetItemsCountRecursive(ref nodeItemsCount, countDeletedNodes, countVisibleNodesOnly, true);
            itemsCount += nodeItemsCount;
        }
        return itemsCount;
    }

    /// <summary>
    /// Gets the number of scene items in the given tree
    /// </summary>
    /// <returns></returns>
    public void GetItemsCount(Node node, ref int itemsCount, bool countDeletedNodes, bool countRoot = true)
    {
        node.GetItemsCountRecursive(ref itemsCount, countDeletedNodes, false, countRoot);
    }

    /// <summary>
    /// Determines whether any hidden nodes exists in the whole scene.
    /// </summary>
    /// <returns></returns>
    public bool AnyHiddenNodes()
    {
        // The result is cached until a node reports a visibility change. Both flags start true, so
        // the first call scans.
        if(!_needToCheckForHiddenNodes)
        {
            return _containsHiddenNodes;
        }

        _needToCheckForHiddenNodes = false;

        List<Node> allNodes = GetAllNodes();

        for(int i = 0; i < allNodes.Count; ++i)
        {
            var node = allNodes[i];

            // Negative ids are skipped, and hidden nodes that are deleted do not count as hidden.
            if(node.m_id < 0 || node.IsVisible)
            {
                continue;
            }
            if (!node.IsDeleted)
            {
                _containsHiddenNodes = true;
                return _containsHiddenNodes;
            }
        }
        _containsHiddenNodes = false;

        return _containsHiddenNodes;
    }

    /// <summary>
    /// Requests the guideline document source.
    /// </summary>
    private void RequestGuidelineSource()
    {
        _guidelineSourceRequester.Value.Request(_guideline, OnGuidelineSourceReceived);
    }

    private void ShowLoadGuidelineBackupPopup(System.DateTime date, Action loadCallback, Action dontLoadCallback)
    {
        string saveDate = _localizer.Localize(date, true);

        var popup = new LORREDOR.UI.Interface.PopupContext();
        popup.title = _localizer.Localize("popup.localSave.title");
        popup.text = _localizer.Localize("popup.localSave.message").Replace("{0}", "( " + saveDate + " )");
        popup.mode = LORREDOR.UI.Interface.PopupContext.Mode.YesNo;
        popup.okCallback = loadCallback;
        popup.cancelCallback = dontLoadCallback;
        LORREDOR.UI.Interface.UIMainController.Instance.DisplayPopup(popup, LORREDOR.UI.Interface.PopupSkin.LoadSceneBackup);
    }

    /// <summary>
    /// Gets a value indicating whether the Guideline backup is enabled or not.
    /// </summary>
    private bool UseGuidelineBackup
    {
        get
        {
            // Backups are used only for release builds of the DISPLAY project in the Production
            // environment, in a guideline context outside AutoSaveSourceV5.
            if (_sessionInfo.Value.Project == Project.DISPLAY && _sessionInfo.Value.Environment == LORREDORUrlParser.EnvironmentType.Production)
            {
                if (_sessionInfo.Value.GuidelineContext && !_sessionInfo.Value.AutoSaveSourceV5)
                {
                    return _appVersion.IsReleaseBuild();
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Actions when all requests are blocked.
    /// </summary>
    private void OnAllRequestsBlocked()
    {
        _guidelineBackup.Value.Save();
    }

    /// <summary>
    /// Prepares the local backup of the guideline: the backup saves the guideline XML source produced by the scene writer,
    /// automatically if enableAutoBackup, and when all the network requests are blocked.
    /// </summary>
    private void SetupGuidelineBackup(IGuideline guideline, bool enableAutoBackup)
    {
        _guidelineBackup.Value.Setup(guideline.Id, () =>
        {
            string source;
            // The backup provider returns null when the writer produced no XML document.
            return GenerateSceneSources().TryGetValue(LORREDOR.Displayer.Scene.Writer.DataFormat.Xml, out source) ? source : null;
        });
        _guidelineBackup.Value.EnableAutoBackup(enableAutoBackup);
        // Removing before adding keeps a single subscription if setup runs more than once.
        _network.OnAllRequestsBlocked -= OnAllRequestsBlocked;
        _network.OnAllRequestsBlocked += OnAllRequestsBlocked;
    }
}
