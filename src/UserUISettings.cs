/*
 * Settings panel with toggles for post-processing and HD. Awake reads the post-processing state
 * from a PostProcessingSwitch found in the scene, and the HD flag from the injected IUserSettings.
 * Start copies both values into the toggles before attaching its own listeners, which then write
 * toggle changes back into the two properties. The cancel button stores both values in user
 * settings and destroys the panel. Clearing the cache logs the activity and empties the injected
 * cache storage.
 */
using JetBrains.Annotations;
using System;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UserUISettings : MonoBehaviour
{
    [SerializeField] private Toggle _postFxToggle = null;
    [SerializeField] private Toggle _useHdToggle = null;
    [SerializeField] public Button _cancel = null;
    private bool _postFxDefaultValue = false;
    private PostProcessingSwitch _postFxScript = null;
    [SerializeField] private Text _hdChangeWarning = null;

    /// <summary>
    /// Forwards to the scene's switch; when none was found, reads return false and writes are
    /// dropped.
    /// </summary>
    private bool PostFx
    {
        get
        {
            if (_postFxScript == null)
                return false;
            return _postFxScript.imageFxActivated;
        }
        set
        {
            if (_postFxScript != null)
                _postFxScript.imageFxActivated = value;
        }
    }

    private bool UseHD { get; set; }

    private void Awake()
    {
        _postFxScript = FindObjectOfType<PostProcessingSwitch>();
        // Snapshot taken before any listener exists, used only by SetDefaultValues.
        _postFxDefaultValue = PostFx;

        // Any exception while reading HD is logged, and UseHD keeps its default of false.
        try
        {
            _userSettings.GetSetting(Setting.HD, out bool useHD);
            UseHD = useHD;
        }
        catch (Exception exception)
        {
            Logger.LogError($"Could not get HD setting: {exception.Message}");
        }
    }

    private void Start()
    {
        SetDefaultValues();
        AddListeners();
    }

    /// <summary>
    /// When StatusDone is set, the body is parsed as XML. No status_disconnected node counts as
    /// success, and a disconnect is logged only if a code node also exists. Parse errors and other
    /// responses are logged as errors.
    /// </summary>
    private void OnAvailable(IHttpResponse response)
    {
        if (response.StatusDone)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                xmlDoc.LoadXml(response.Text);

                // No problem detected
                if (xmlDoc.SelectSingleNode("//status_disconnected") == null)
                {
                    Debug.Log("User settings had been set. Response  = " + response.Text);

                }
                else if (xmlDoc.SelectSingleNode("//code") != null)
                {
                    Debug.Log("You are currently disconnected. User settings could not be set. Response  = " + response.Text);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Invalid setUserSetting xml file! Exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
    }

    /// <summary>
    /// RemoveAllListeners clears every listener added at runtime, not only the ones from
    /// AddListeners.
    /// </summary>
    private void OnDestroy()
    {
        _cancel.onClick.RemoveAllListeners();
        _postFxToggle.onValueChanged.RemoveAllListeners();
        _useHdToggle.onValueChanged.RemoveAllListeners();
    }

    public void OnClickLinkClearCache()
    {
        _activityLogger.Log("settingsModal_button_clearCache");
        _cacheStorage.DeleteAll();
    }

    [Inject, UsedImplicitly]
    private void Init(
        IUserSettings userSettings,
        IActivityLogger activityLogger,
        ICacheStorage cacheStorage)
    {
        _userSettings = userSettings;
        _activityLogger = activityLogger;
        _cacheStorage = cacheStorage;
    }

    private IUserSettings _userSettings = null;
    private IActivityLogger _activityLogger = null;
    private ICacheStorage _cacheStorage = null;

    private void AddListeners()
    {
        _postFxToggle.onValueChanged.AddListener(delegate (bool activated)
        {
            PostFx = activated;
        });

        _useHdToggle.onValueChanged.AddListener(delegate (bool activated)
        {
            UseHD = activated;
            // Visibility is flipped on each change rather than set from activated: starting
            // hidden, switching on shows the warning, and switching back off hides it again.
            _hdChangeWarning.gameObject.SetActive(!_hdChangeWarning.gameObject.activeInHierarchy);
        });

        // Stores PostFx under Setting.AO and UseHD under Setting.HD, then closes the panel.
        _cancel.onClick.AddListener(delegate
        {
            _userSettings.SetSetting(Setting.AO, PostFx);
            _userSettings.SetSetting(Setting.HD, UseHD);
            Destroy(gameObject);
        });
    }

    private void SetDefaultValues()
    {
        // Runs before AddListeners, so neither this Invoke nor the isOn assignments reach the
        // handlers added there.
        _postFxToggle.onValueChanged.Invoke(_postFxDefaultValue);
        _postFxToggle.isOn = _postFxDefaultValue;
        _useHdToggle.onValueChanged.Invoke(UseHD);
        _useHdToggle.isOn = UseHD;
    }
}
