/*
 * Drives the startup and session of the 3D guideline editor as a scene-wide singleton. Awake
 * registers the instance and sets network headers, and Zenject then injects services through Init.
 * SetClientSessionInfo parses the session string, installs auth bindings and headers, and requests
 * the client config. OnConfigReceived stores privileges, user info and item types, instantiates
 * the managers, and starts StartLoading, which registers scene callbacks and loads either a
 * guideline or a composite. The session info, privileges and IsSessionExpired are shared across
 * these steps, so config must arrive before access rights, UI enabling or keep-alive refreshes are
 * used.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LORREDOR.Common;
using LORREDOR.Displayer.Note;
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[AddComponentMenu("Guideline3d/Managers/Guideline manager")]
public partial class GuidelineManager : Display3DManager
{
    public bool m_connectEditorToDisplayer = true;

    /// <summary>
    /// Prefab names, each loaded from _managersResourcesPath by InstantiateManagers; changing one
    /// must match a resource of that name.
    /// </summary>
    public string m_manipulationsManagerName = "ManipulationsManager";
    public string m_commandManagerName = "CommandManager";
    public string m_guiManagerName = "GUIManager";
    public string m_guidelineUIManagerName = "GuidelineUIManager";
    public string m_snapManagerName = "SnapManager";
    public string m_inputControllerName = "InputController";
    public string m_itemIconsControllerName = "ItemIconsController";
    /// <summary>
    /// Set in Awake; a second instance destroys itself instead of replacing this one.
    /// </summary>
    private static GuidelineManager m_instance;

    private ILocalizer _localizer;

    /// <summary>
    /// Lazy wrappers resolve on first .Value, so bindings installed later (auth key, refresher) are
    /// only looked up when first used.
    /// </summary>
    private LazyInject<IAuthenticationKey> _authenticationKey;
    private LazyInject<IAuthRefresher> _authRefresher;
    private LazyInject<IConfigRequester> _configRequester;
    private LazyInject<IActionLogClearer> _actionLogClearer;
    private LazyInject<ExportCameraFactory> _exportCameraFactory;
    private LazyInject<IUserSettings> _userSettings;
    private SessionInfoFromStringFactory _sessionInfoFromStringFactory;

    /// <summary>
    /// Set true once the login callback in OnAuthResponseReceived fires.
    /// </summary>
    private bool m_authenticated = false;

    /// <summary>
    /// Null until OnConfigReceived stores it; ReadAndWriteAccess and EnableUIAndLibrary dereference
    /// it, so they must not run before config arrives.
    /// </summary>
    private IUserPrivileges _userPrivileges;
    private IItemTypes _itemTypes;
    private IUserInfos _userInfos;
    private ILocales _locales;

    private IAppUpdateChecker _appUpdateChecker;
    private IActivityLogger _activityLogger;

    /// <summary>
    /// When false, the expired-session notification shows a fixed English text instead of a
    /// localization key.
    /// </summary>
    private bool m_localizedTextsAvailable;

    public LORREDOR.Displayer.Note.NoteConfig NoteConfig => _noteConfig;
    private NoteConfig _noteConfig;

    /// <summary>
    /// Set by DisplayNotificationForExpiredSession; once true, AuthenticationRefresh returns
    /// without calling KeepAlive.
    /// </summary>
    public bool IsSessionExpired { get; private set; }

    /// <summary>
    /// Callbacks run at the end of InstantiateManagers; SetClientSessionInfo adds InitAutoSave here
    /// so it runs only after the managers it uses exist.
    /// </summary>
    private event Action _onManagersAvailable = null;
    
    public static GuidelineManager GetInstance()
    {
        return m_instance;
    }

    public bool HasChanged()
    {
        // Returns false when no CommandManager exists yet, e.g. before config has been received.
        return CommandManager.GetInstance() != null && CommandManager.GetInstance().IsSceneAltered;
    }

    public string GetUserMeasureUnit()
    {
        // Fallback used when user info is missing or its unit is empty.
        string measureUnit = "mm";

        if (_userInfos == null || string.IsNullOrEmpty(_userInfos.MeasureUnit))
        {
            Logger.LogWarning("Unable to read user measure unit, set default measure unity : " + measureUnit + "\n");
            return measureUnit;
        }

        return _userInfos.MeasureUnit;
    }

    public string GetUserEmail()
    {
        // Null when user info is not loaded; lowercased so comparisons elsewhere ignore case.
        return _userInfos?.Email.ToLower();
    }

    public string GetUserId()
    {
        // Lowercased before HasReadAndWriteAccess compares it with the document creator id.
        return _userInfos?.Id.ToLower();
    }

    public string GetUserName()
    {
        // With no user info both parts are null and the result is a single space, not null.
        return _userInfos?.Firstname + " " + _userInfos?.Lastname;
    }

    public bool ReadAndWriteAccess => HasReadAndWriteAccess();

    /// <summary>
    /// ForceReadOnly always wins. In a guideline context or any non-V5 session, write is granted
    /// for others-guidelines write privilege or when the user created the document. V5 sessions
    /// then also pass with composite-update privilege, e.g. a V5 guideline opened by a non-creator
    /// without others-write still gets true if ItemCompositeUpdateEnabled is set.
    /// </summary>
    private bool HasReadAndWriteAccess()
    {
        if (_sessionInfo.ForceReadOnly)
        {
            return false;
        }

        if (_sessionInfo.GuidelineContext || !_sessionInfo.IsV5)
        {
            // In the context of a guideline, the user can change its props if:
            //
            // * he has write privilege on "others guidelines";
            // * the guideline was created by the the current user.

            if (_userPrivileges.OthersGuidelinesWriteEnabled)
            {
                return true;
            }
            else if (GetUserId() == SceneManager.GetInstance().DocumentCreatorId)
            {
                return true;
            }
        }

        if (_sessionInfo.IsV5)
        {
            if (_userPrivileges.ItemCompositeUpdateEnabled)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsLORREDORUser()
    {
        // Matches addresses whose domain is the one in the pattern followed by a lowercase suffix;
        // the match is case-sensitive, which GetUserEmail's lowercasing accommodates.
        Regex _mailRegex = new Regex(".+@lorredor[.][a-z]+$");
        return !string.IsNullOrEmpty(GetUserEmail()) && _mailRegex.IsMatch(GetUserEmail());
    }

    public void Awake()
    {
        // Returns before touching the network so a duplicate does not re-register the notification
        // callback or headers.
        if (m_instance != null)
        {
            Logger.LogError("Guideline manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        Logger.Log("Guideline3d manager initialized\n", Logger.DebugMask.SceneLoading);

        // register potential network error management func.
        _network.NotificationCallback += SendNotification;

        // Common headers are sent with every request made through _network.
        _network.SetCommonHeaders("Unity", "1");
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION", "DISPLAY EDITOR 3D");
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION-VERSION", AppVersion.Instance.ToString());

        Logger.Log("APPLICATION INFO\n engine : " + Application.unityVersion + "\n platform " + SystemInfo.operatingSystem);

        // Assigned last, so GetInstance returns null until this Awake completes.
        m_instance = this;
    }

    [Inject, UsedImplicitly]
    private void Init(
        ILocalizer localizer,
        LazyInject<IAuthenticationKey> authenticationKey,
        LazyInject<IAuthRefresher> authRefresher,
        LazyInject<IConfigRequester> configRequester,
        LazyInject<IActionLogClearer> actionLogClearer,
        LazyInject<ExportCameraFactory> exportCameraFactory,
        LazyInject<IUserSettings> userSettings,
        SessionInfoFromStringFactory sessionInfoFactory,
        IAppUpdateChecker appUpdateChecker,
        IActivityLogger activityLogger)
    {
        // Called by Zenject method injection; lazy services are only stored here, not resolved.
        _localizer = localizer;
        _authenticationKey = authenticationKey;
        _authRefresher = authRefresher;
        _configRequester = configRequester;
        _actionLogClearer = actionLogClearer;
        _exportCameraFactory = exportCameraFactory;
        _userSettings = userSettings;
        _sessionInfoFromStringFactory = sessionInfoFactory;
        _appUpdateChecker = appUpdateChecker;
        _activityLogger = activityLogger;
    }

    protected override void InstallDelayedAuthKeyInstanceBinding(bool isV5, IAuthenticationKey authenticationKey)
    {
        base.InstallDelayedAuthKeyInstanceBinding(isV5, authenticationKey);

        // Subscribes after the base class installs the key binding, since resolving the refresher
        // needs it; runs from both SetClientSessionInfo and OnAuthResponseReceived.
        _authRefresher.Value.OnSessionExpired += DisplayNotificationForExpiredSession;
    }
    
    /// <summary>
    /// Load NoteConfig from Resources/Config/NoteConfig.xml
    /// </summary>
    private void LoadNoteConfig()
    {
        // Resources paths omit the extension and are relative to a Resources folder.
        var textAsset = Resources.Load("Config/NoteConfig") as TextAsset;

        if (textAsset == null)
        {
            Logger.LogError("Cannot load NoteConfig from resources!");
        }

        var stringReader = new StringReader(textAsset.text);

        var xmlSerializer = new XmlSerializer(typeof(NoteConfig));

        try
        {
            // The as-cast yields null if the XML root is another type; a deserialization error is
            // only logged and _noteConfig keeps its previous value.
            _noteConfig = xmlSerializer.Deserialize(stringReader) as NoteConfig;
        }
        catch (Exception e)
        {
            Logger.LogError("Error while deserializing NoteConfig : " + e);
        }
    }

    /// <summary>
    /// Registered on _network in Awake so network errors surface as basic notifications.
    /// </summary>
    private void SendNotification(CommonEnums.NotificationLevel level, string message)
    {
        NotificationFactory
            .NotificationController
            .DisplayNotification(
                new NotificationDataBasic(level, message, 0f),
                NotificationSkin.Basic
            );
    }

    public void OnApplicationQuit()
    {
        // Both branches flush the command log; only the editor branch also detaches the event
        // handlers.
        if (Application.isEditor)
        {
            CommandManager.GetInstance()?.FlushCommandLog(true);

            _network.NotificationCallback -= SendNotification;

            try
            {
                // Reading .Value resolves the lazy binding, which throws ZenjectException if it
                // was never installed.
                _authRefresher.Value.OnSessionExpired -= DisplayNotificationForExpiredSession;
            }
            catch (ZenjectException e)
            {
                // This can happen if you stop Play mode while still logging in. It's not an error
                Debug.LogWarning("Could not unsubscribe events for _authRefresher. This is normal if you stopped before login\n" + e.Message);
            }
        }
        else
        {
            CommandManager.GetInstance()?.FlushCommandLog(true);
        }
    }

    private void StartEditorAuthentication()
    {
        try
        {
            // Login completes asynchronously through OnAuthResponseReceived; only exceptions
            // thrown during the call itself are caught and logged.
            _authentication.Value.LogIn(_sessionInfo.InstanceName, _sessionInfo.UserEmail, _sessionInfo.Pwd, OnAuthResponseReceived, _sessionInfo.UsurpedUserEmail);
        }
        catch (Exception e)
        {
            Logger.LogError(e.Message + "\n" + e.StackTrace);
        }
    }

    private void OnAuthResponseReceived(string keyContent)
    {
        m_authenticated = true;

        // Builds the key from the login response, then installs its binding before requesting
        // config, the same order SetClientSessionInfo follows.
        var authenticationKey = _authKeyFactory.Value.Create(keyContent);

        InstallDelayedAuthKeyInstanceBinding(_sessionInfo.IsV5, authenticationKey);

        RequestConfig();
    }

    public void SetClientSessionInfo(string sessionInfo)
    {
        // A value of exactly 0 stops startup entirely; the notification is deferred one frame via
        // a coroutine. With days still left, startup continues and CheckForUpdates shows a timed
        // reminder later.
        if (_appUpdateChecker.DaysLeftBeforeUpdateRequired() == 0)
        {
            StartCoroutine(DisplayNotificationToDownloadDisplayAfterOneFrame(
                "A new version of Display 3D is required to continue, click here to download it"));

            return;
        }

        try
        {
            // On a parse failure nothing else is installed or requested; the user only sees an
            // error notification.
            _sessionInfo = _sessionInfoFromStringFactory.Create(sessionInfo);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not create session info " + e.Message);
            NotificationFactory
                .NotificationController
                .DisplayNotification(
                    new NotificationDataBasic(CommonEnums.NotificationLevel.Error,
                        "Incorrect application parameters. Please contact the support team"),
                    NotificationSkin.Basic
                );
            return;
        }

        // The API URL is set before any binding or request that could use it.
        _api.Url = _sessionInfo.ApiUrl;

        if (_sessionInfo.AutoSaveSourceV5)
        {
            // Auto-save rebinding and saver creation need SceneManager, so they wait for the
            // managers-available event.
            _onManagersAvailable += InitAutoSave;
        }

        InstallDelayedBindings(_sessionInfo);

        // The cast requires the factory to produce a SessionInfoDisplay; any other type throws
        // InvalidCastException here.
        var authenticationKey = _authKeyFactory.Value.Create(((SessionInfoDisplay)_sessionInfo).StartupAuthKeyContent);

        InstallDelayedAuthKeyInstanceBinding(_sessionInfo.IsV5, authenticationKey);

        Logger.Log("Client session info :\n" + _sessionInfo + "\n", Logger.DebugMask.SceneLoading);

        // V5 authenticates with an instance header and a bearer token; older sessions use form
        // encoding and cookies parsed from the key content split on ';'. Both read the key through
        // the binding installed just above.
        if (_sessionInfo.IsV5)
        {
            _network.SetCommonHeaders("X-LORREDOR-INSTANCE", _sessionInfo.InstanceName);
            _network.SetCommonHeaders("Authorization", "Bearer " + _authenticationKey.Value.Content);
        }
        else
        {
            _network.SetCommonHeaders("Content-Type", "application/x-www-form-urlencoded");
            _network.UpdateCookies(_authenticationKey.Value.Content, ';', _sessionInfo.ClientBaseUrl);
        }

        // Keeps the session alive at startup; later refreshes come from CommandManager activity
        // events.
        AuthenticationRefresh();

        RequestConfig();
    }

    private void InitAutoSave()
    {
        // Switches source loading to the migrated V5 requester, flags requests as migration mode
        // and makes HTTP the default loading path.
        _container.Rebind<IGuidelineSourceRequester>().To<GuidelineMigratedSourceRequesterV5>().AsSingle();
        _network.SetCommonHeaders("X-LORREDOR-MIGRATION-MODE", "On");
        DataLoadingManager.Instance.DefaultLoadingFlag = DataLoadingManager.LoadingFlag.HTTP;

        // The saver is given SceneManager's load, save and saved-callback hooks as delegates.
        new SceneAutoSaver(
            SceneManager.GetInstance().AddOnGuidelineFullyLoadedCallback,
            SceneManager.GetInstance().Save,
            SceneManager.GetInstance().AddOnGuidelineSavedCallback
        );
    }

    private void RegisterAuthenticationRefreshEvent()
    {
        // Requires CommandManager to exist, so it is called only after InstantiateManagers.
        CommandManager.GetInstance().OnRegisterActivity += AuthenticationRefresh;
    }

    private void RequestConfig()
    {
        // Fetches the config for the session's element; OnConfigReceived continues the startup
        // chain.
        _configRequester.Value.Request(_sessionInfo.ElementId, OnConfigReceived);
    }

    /*************************
     * MANAGERS INSTANTIATION
     *************************/

    protected override void InstantiateManagers()
    {
        // The input controller is created before the base managers and without an existence check.
        Instantiate(Resources.Load(_managersResourcesPath + m_inputControllerName));

        base.InstantiateManagers();

        // Enabled only after the base managers have created the main camera controller.
        CameraController.Main.enabled = true;

        // Each manager is created only if its singleton is absent; all but SnapManager are created
        // with injection.
        if (ManipulationsManager.GetInstance() == null)
        {
            InstantiateInjectedManager(m_manipulationsManagerName);
        }

        if (CommandManager.GetInstance() == null)
        {
            InstantiateInjectedManager(m_commandManagerName);
        }

        if (SnapManager.GetInstance() == null)
        {
            InstantiateManager(m_snapManagerName);
        }

        if (GUIManager.GetInstance() == null)
        {
            InstantiateInjectedManager(m_guiManagerName);
        }

        if (GuidelineUIManager.GetInstance() == null)
        {
            InstantiateInjectedManager(m_guidelineUIManagerName);
        }

        Instantiate(Resources.Load(_managersResourcesPath + m_itemIconsControllerName));

        // Fires deferred setup such as InitAutoSave once every manager exists.
        _onManagersAvailable?.Invoke();
    }
    
    /******************
     * SCENE LOADING
     *******************/

    void ActivateAO()
    {
        // Ambient occlusion defaults to on when the user has no stored setting; a
        // PostProcessingSwitch must exist in the scene.
        FindObjectOfType<PostProcessingSwitch>().imageFxActivated = _userSettings.Value.GetSetting(Setting.AO, true);
    }
    
    void EnableUIAndLibrary()
    {
        // Composite creation needs the privilege, loaded item types and an available composite 3D
        // type; missing item types simply disable it.
        bool compositeCreationEnabled = _userPrivileges.ItemCompositeCreationEnabled
                                        && _itemTypes != null
                                        && _itemTypes.CompositeObject3D.IsAvailable;

        Logger.Log("Read/write allowed : " + ReadAndWriteAccess + "  Creating composites allowed : " + compositeCreationEnabled + "\n");

        var applicationRights = new ApplicationRights(
            ReadAndWriteAccess,
            _sessionInfo.GuidelineContext,
            compositeCreationEnabled,
            _sessionInfo.IsV5
        );

        // Publishing the rights before enabling the UI lets UI listeners read them when they
        // activate.
        UIMainController.Instance.applicationRights.Value = applicationRights;

        UIMainController.Instance.uiEnabled.Value = true;

        UIInit uiInit = FindObjectOfType<UIInit>();

        if (uiInit != null)
        {
            UIMainController.LocalizeAllTextFields(uiInit.gameObject);
        }

        // The library and turnover filter panel appear only with write access; the turnover
        // controller is created only for non-V5 guidelines and only once.
        if (ReadAndWriteAccess)
        {
            GuidelineUIManager.GetInstance().InitLibrary();

            if (_sessionInfo.GuidelineContext
                && !_sessionInfo.IsV5
                && TurnoverController.GetInstance() == null)
            {
                new TurnoverController(TurnoverController.FilterUIMode.ExternalPanel,
                    _sessionInfo.GuidelineContext);
            }
        }
        // Any far-clip helper under the main camera is disabled.
        CameraFarClipper cameraCilpArea = CameraController.Main.Camera.gameObject.GetComponentInChildren<CameraFarClipper>();
        if (cameraCilpArea!=null)
            cameraCilpArea.gameObject.SetActive(false);
    }

    IEnumerator StartLoading()
    {
        Logger.Log("Start loading - Time : " + Time.time + "\n", Logger.DebugMask.Profiling);
        // require some delay to ensure that all injected objects are ready (e.g. CmdManager)

        yield return new WaitForEndOfFrame();
        // Two end-of-frame waits before registering callbacks on SceneManager.
        yield return new WaitForEndOfFrame();

        // order matters 
        SceneManager.GetInstance().AddOnSceneReadyForUIDisplayCallback(ActivateAO);
                // Ready-for-UI callbacks run AO then UI; items-loaded callbacks run load timing,
                // update check, then action-log clearing.
                SceneManager.GetInstance().AddOnSceneReadyForUIDisplayCallback(EnableUIAndLibrary);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(OnDocumentLoaded);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(CheckForUpdates);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(ClearActionLogs);

        // Logs the open event once loading starts, by context.
        _activityLogger.Log(_sessionInfo.GuidelineContext ? "guideline_opened" : "composite_opened", true);

        if (_sessionInfo.GuidelineContext)
        {
            SceneManager.GetInstance().GetGuideline(_sessionInfo.ElementId);
        }
        else
        {
            SceneManager.GetInstance().LoadCompositeScene(_sessionInfo.ElementId);
        }
    }

    private void OnDocumentLoaded(bool success)
    {
        Logger.Log("End loading - Time : " + Time.time + "\n", Logger.DebugMask.Profiling);

        if (ReadAndWriteAccess)
        {
            // Scene-altering commands are unblocked only with write access; otherwise their
            // blocking flag is left as is.
            CommandManager.GetInstance().BlockCommandsAlteringScene = false;
        }
    }

    private void CheckForUpdates(bool success)
    {
        // Unsubscribes itself so the reminder appears once even if items load again.
        SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(CheckForUpdates);

        int daysLeft = _appUpdateChecker.DaysLeftBeforeUpdateRequired();

        if (daysLeft > 0)
        {
            string message = _localizer.Localize("guideline.3d.notification.updateInDays");
            // The localized template uses a "{0}" placeholder, e.g. 5 days left gives the text
            // with "5" substituted.
            message = message.Replace("{0}", daysLeft.ToString());

            const int timeout = 60;
            DisplayNotificationToDownloadDisplay(message, timeout);
        }
    }

    IEnumerator DisplayNotificationToDownloadDisplayAfterOneFrame(string message)
    {
        // Waits one frame before showing the notification.
        yield return null;
        DisplayNotificationToDownloadDisplay(message);
    }

    private void DisplayNotificationToDownloadDisplay(string message, int timeout = -1)
    {
        // A null controller propagates to a null notification, which is logged instead of
        // throwing; the default timeout of -1 is passed when none is given.
        var notification = NotificationFactory
            .NotificationController?
            .DisplayNotification(
                new NotificationDataBasic(CommonEnums.NotificationLevel.Info,
                    message, timeout), NotificationSkin.Basic);

        if (notification == null)
        {
            Logger.LogError($"Could not create update notification for message {message}");
            return;
        }

        // Prepare the notification to redirect to a download URL when the user clicks on the notification.
        Button btn = notification.gameObject.AddComponent<Button>();
        // Clicking opens the platform-specific update URL and logs the click.
        btn.onClick.AddListener(() => Application.OpenURL(_appUpdateChecker.GetUpdateUrl(Application.platform)));
        btn.onClick.AddListener(() =>  _activityLogger.Log("notif_lastEditorVersion_clicked", true));
        notification.gameObject.AddComponent<ChangeMouseCursorOnHover>();
    }

    private void OnConfigReceived(IUserPrivileges userPrivileges,
        IUserInfos userInfos,
        ILocales locales,
        IItemTypes itemTypes,
        bool isHdClient)
    {
        // Only privileges and locales are required; user infos and item types may still be null
        // past this check.
        if (userPrivileges == null || locales == null)
        {
            Logger.LogError("Error in retrieving 3d config, will not continue loading");
            NotificationFactory
                .NotificationController
                .DisplayNotification(
                    new NotificationDataBasic(CommonEnums.NotificationLevel.Error,
                        "Could not load client config! This may be due to corrupted data or a connection issue"),
                    NotificationSkin.Basic);

            return;
        }

        _userInfos = userInfos;
        _userPrivileges = userPrivileges;
        _locales = locales;
        _itemTypes = itemTypes;

        // The server's HD flag seeds the setting only when none is stored, so a user's saved
        // choice wins afterwards.
        if (!_userSettings.Value.HasSetting(Setting.HD))
        {
            _userSettings.Value.SetSetting(Setting.HD, isHdClient);
        }

        // The resolved HD value is only logged here.
        _userSettings.Value.GetSetting(Setting.HD, out bool useHd);
        Logger.Log("USE HD: " + useHd);

        // V4 user info carries a locale that overrides the session language; this assumes the
        // session info is a SessionInfo.
        var userInfosV4 = _userInfos as UserInfosV4;
        if (userInfosV4 != null)
        {
            (_sessionInfo as SessionInfo).OverrideUserLanguage(userInfosV4.Locale);
        }

        // initialize ActivityLogger now that we have the user ID
        if (_sessionInfo.IsV5 && _userInfos != null)
        {
            _activityLogger.Initialize(_userInfos.Id);
        }

        // Platform events are logged only for standalone macOS and Windows players.
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            _activityLogger.Log("platform_macOS", true);
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            _activityLogger.Log("platform_win64", true);
        }

        // Managers come first because localization, the refresh registration and loading depend on
        // them.
        InstantiateManagers();

        InitLocalize();

        //Register the event to make the refresh when click on the scene
        RegisterAuthenticationRefreshEvent();

        // StartCoroutine runs until the first yield, so LoadNoteConfig below completes before the
        // coroutine resumes.
        StartCoroutine(StartLoading());

        LoadNoteConfig();
    }

    private void ClearActionLogs(bool sceneLoadSuccess)
    {
        // A failed scene load skips clearing entirely.
        if (!sceneLoadSuccess)
        {
            return;
        }

        // The server-side log is cleared only in a built player for guidelines; other cases report
        // success immediately.
        if (!Application.isEditor
            && _sessionInfo.GuidelineContext)
        {
            _actionLogClearer.Value.ClearActionsLog(OnActionLogsCleared);
        }
        else
        {
            OnActionLogsCleared(true);
        }
    }

    private void OnActionLogsCleared(bool success)
    {
        if (!success)
        {
            Logger.LogError("Clear actions log failed!");
        }
    }

    /*************************
     * Global States Management
     *************************/
    public DocumentGlobalStates GetSceneGlobalStates(bool useHDRaycaster = false)
    {
        // Combines export UI flags, the authoring camera and the current selection into one object
        // for serialization.
        var states = new DocumentGlobalStates();

        var exportSettings = GetExportUISettings();
        states.ShowGrid = exportSettings.ShowGrid;
        states.ShowBackground = exportSettings.ShowBackground;
        states.ShowNotes = exportSettings.ShowNotes;
        states.ShowRulers = exportSettings.ShowRulers;
        states.UseHDRaycaster = useHDRaycaster;
        // The as-cast gives null when the factory creates a different camera type, leaving the
        // authoring camera unset.
        states.AuthoringCamera = GetExportCamera() as ExportCameraV4;

        if (states.AuthoringCamera != null)
        {
            // The authoring camera always gets this fixed id and name.
            states.AuthoringCamera.Uid = "Camera_Authoring_View";
            states.AuthoringCamera.Name = "Camera_Authoring_View";
        }

        var manipulationsManager = ManipulationsManager.GetInstance();
        // SelectedItems is left at its default when nothing is selected.
        if (ManipulationsManager.GetInstance().SelectedNodes.Count > 0)
        {
            states.SelectedItems = new System.Collections.Generic.List<int>();
            foreach(var node in manipulationsManager.SelectedNodes)
            {
                states.SelectedItems.Add(node.m_id);
            }
        }

        return states;
    }

    /// <summary>
    /// Get the background color and the UI settings (isGridDisplayed, isBackgroundDisplayed, isNotesDisplayed, isNavigationDisplayed)
    /// </summary>
    public ExportUISettings GetExportUISettings()
    {
        // Read live from the graphics, note and ruler singletons.
        var exportUISettings = new ExportUISettings()
        {
            ShowGrid = GraphicsManager.GetInstance().ShowGrid,
            ShowBackground = GraphicsManager.GetInstance().ShowBackground,
            ShowNotes = HUDNoteV2Manager.Instance.ShowNotes,
            ShowRulers = HUDRuler.ShowRulers
        };
        return exportUISettings;
    }

    /// <summary>
    /// Get the camera data (fov, position, rotation)
    /// </summary>
    public IExportCamera GetExportCamera()
    {
        // The main camera controller must be a GuidelineCameraController; otherwise the cast gives
        // null and the next access throws.
        var camera = CameraController.Main as GuidelineCameraController;

        var exportCamera = _exportCameraFactory.Value.Create(
            camera.HorizontalFov,
            camera.Camera.nearClipPlane,
            camera.transform.position,
            camera.transform.rotation.eulerAngles
        );

        return exportCamera;
    }

    /// <summary>
    ///  Get a string containing the scene global states (export ui settings and camera infos)
    /// </summary>
    /// <returns>A string containing the scene global states</returns>
    public string GetSceneGlobalStatesString(bool useHDRaycaster = false)
    {
        // Serializes the states built by GetSceneGlobalStates.
        return GetSceneGlobalStates(useHDRaycaster).Serialize();
    }

    // --------------------------------------
    // Authentication
    // --------------------------------------
    private void AuthenticationRefresh()
    {
        // Once expired, no further keep-alive calls are made.
        if (IsSessionExpired)
        {
            return;
        }

        try
        {
            // Failures are logged, not rethrown, so a failed refresh does not interrupt the
            // caller.
            _authRefresher.Value.KeepAlive();
        }
        catch (Exception e)
        {
            Logger.LogError("authentication refresh failed : " + e);
        }
    }

    private void DisplayNotificationForExpiredSession()
    {
        // Set first so any refresh triggered later returns early.
        IsSessionExpired = true;

        var notificationData = new NotificationDataBasic(CommonEnums.NotificationLevel.Error,
            "guideline.3d.notification.sessionExpired");

        if (!m_localizedTextsAvailable)
        {
            notificationData.message = "Browser session expired. Please close the application, log in and try again.";
        }

        // The last argument tells the controller whether to localize the message.
        NotificationFactory
            .NotificationController
            .DisplayNotification(
                notificationData,
                NotificationSkin.Basic,
                m_localizedTextsAvailable
            );
    }
}
