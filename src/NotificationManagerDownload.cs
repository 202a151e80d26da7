/*
 * Shows a finished export as a clickable notification and saves its bytes to a file the user
 * picks. SetNotification decides the source: a URL to fetch later, or bytes already held in the
 * notification data. Turning the toggle on starts one of two paths. With a URL, it shows a loading
 * notification, hides this object and requests the URL, and OnResourceAvailable then opens the
 * save panel. Without one, it opens the save panel at once. OpenPanel swaps in the OS cursor and
 * opens the file browser, and OnDone writes the bytes, restores the cursor and destroys this
 * notification.
 */
using System;
using System.IO;
using Zenject;
using LORREDOR;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NotificationManagerDownload : NotificationManager
{
    /// <summary>
    /// Empty when the bytes come straight from the notification data rather than a download.
    /// </summary>
    string url;

    protected Toggle m_button;

    NotificationManager notificationManager;

    /// <summary>
    /// Set by the caller after creation; it picks the click log entry and the save panel's title
    /// and extension.
    /// </summary>
    public ExportType FinishedExportType;

    /// <summary>
    /// The default file name shown in the save panel. For BLUEPRINT it also supplies the extension.
    /// </summary>
    string fileName;

    byte[] resourceBytes;

    private IActivityLogger _activityLogger;

    /// <summary>
    /// Called by Zenject injection to supply the activity logger.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(IActivityLogger activityLogger)
    {
        _activityLogger = activityLogger;
    }

    public override void Awake()
    {
        base.Awake();

        m_button = GetComponentInChildren<Toggle>();
        SetButtonCallback();
    }

    void SetButtonCallback()
    {
        // The toggle fires on both on and off, but only the on state acts. Disabling interaction
        // blocks a second click.
        m_button.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (isOn)
            {
                LogClickActivity();
                m_button.interactable = false;
                if (!string.IsNullOrEmpty(url))
                {
                    notificationManager = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataLoading("guideline.3d.notification.dowloading", false),
                        NotificationSkin.Loading, true, -1) as NotificationManager;
                    _network.SendRequestAsync(url, OnResourceAvailable);
                    // The object is only hidden, not destroyed, so OnResourceAvailable can still
                    // run on it.
                    gameObject.SetActive(false);
                }
                else
                {
                    OpenPanel();
                }
            }
        });
    }

    private void LogClickActivity()
    {
        switch (FinishedExportType)
        {
            case ExportType.PNG:
                _activityLogger.Log("downloadNotif_PNG_clicked");
                break;
            case ExportType.SNAPSHOT:
                _activityLogger.Log("downloadNotif_snapshot_clicked");
                break;
            default:
                break;
        }
    }

    void OpenPanel()
    {
        string panelTitle = null;
        string[] extensions = null;

        switch (FinishedExportType)
        {
            case ExportType.PDF:
                panelTitle = "Save PDF";
                extensions = new string[1] { "pdf" };
                break;

            case ExportType.PPT:
                panelTitle = "Save PPT";
                extensions = new string[1] { "pptx" };
                break;

            case ExportType.PNG:
                panelTitle = "Save ZIP";
                extensions = new string[1] { "zip" };
                break;

            case ExportType.BLUEPRINT:
                panelTitle = "Save PDF/PNG";
                // The extension comes from the file name, e.g. "plan.png" gives ".png", trimmed to
                // "png".
                extensions = new string[1] { Path.GetExtension(fileName).TrimStart('.') };
                break;

            case ExportType.SNAPSHOT:
                panelTitle = "Save PNG";
                extensions = new string[1] { "png" };
                break;

            case ExportType.EXCEL:
                panelTitle = "Save XLS";
                extensions = new string[1] { "xls" };
                break;

            default:
                panelTitle = "Save";
                extensions = new string[3] { "zip", "png", "pdf" };
                break;
        }
        var cmc = UIMainController.Instance.Cursor as CustomMouseCursor;
        // The current cursor name is captured before it is cleared so OnDone can restore it.
        var previousCursorName = cmc.MainCursor.name;
        cmc.UseOSMouse = true;
        UIMainController.Instance.Cursor.SetCursor(null);


        PygmyMonkey.FileBrowser.FileBrowser.SaveFilePanel(panelTitle, "Save your export", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName, extensions, null,
            (cancelled, path) => OnDone(cancelled, path, previousCursorName));
    }

    void OnDone(bool canceled, string filePath, string previousCursorName)
    {
        var cmc = UIMainController.Instance.Cursor as CustomMouseCursor;

        if (canceled)
        {
            Logger.LogWarning("[Save File] Canceled");
            ActivityLogger.Instance.Log("fileExplorer_button_cancel");

            // The cursor reset and Destroy are posted through the main-thread dispatcher rather
            // than run directly in the file browser callback.
            _mainthreadDispatcher.Dispatch(() =>
            {
                cmc.UseOSMouse = false;
                UIMainController.Instance.Cursor.SetCursor(previousCursorName);
                Destroy(gameObject);
            });
            return;
        }
        Logger.Log("[Save File] You can now save the file to the path: " + filePath);
        ActivityLogger.Instance.Log("fileExplorer_button_save");

        // A failed write is only logged, and the notification is still closed below.
        if (!SaveResource(filePath, resourceBytes))
        {
            Logger.LogError("[Save File] file saving error");
        }

        _mainthreadDispatcher.Dispatch(() =>
        {
            cmc.UseOSMouse = false;
            UIMainController.Instance.Cursor.SetCursor(previousCursorName);
            Destroy(gameObject);
        });
    }

    void OnResourceAvailable(IHttpResponse response)
    {
        bool erreur = false;
        if (response.StatusDone)
        {
            // The response is cast to HttpResponse to reach its Bytes. A null array counts as an
            // error, like a failed request.
            resourceBytes = (response as HttpResponse).Bytes;
            if (resourceBytes == null)
            {
                Logger.LogError("Downloaded resource : " + response.RequestURI + " is undefined!\n");
                NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.downloadResourceError", 3f),
                    NotificationSkin.Basic, true, transform.GetSiblingIndex());
                erreur = true;
            }
        }
        else
        {
            Logger.LogError("Error downloading resource : " + response.RequestURI + "\n");
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.downloadResourceError", 3f),
                NotificationSkin.Basic, true, transform.GetSiblingIndex());
            erreur = true;
        }
        // The loading notification is removed on success and on failure alike.
        Destroy(notificationManager.gameObject);
        if (!erreur)
        {
            OpenPanel();
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Returns false instead of throwing when the write fails, after logging the exception.
    /// </summary>
    protected bool SaveResource(string FileName, byte[] Data)
    {
        try
        {
            File.WriteAllBytes(FileName, Data);
        }
        catch (Exception exp)
        {
            Logger.LogError("Exception caught : " + exp);
            return false;
        }
        return true;
    }

    public override void SetNotification(NotificationData data, bool localize = true)
    {
        base.SetNotification(data, localize);

        var dlData = data as NotificationDataDownload;

        url = dlData.url;

        if (!string.IsNullOrEmpty(url))
        {
            // The file name is the last segment of the URL path, e.g. ".../exports/plan.png" gives
            // "plan.png".
            var uri = new Uri(url);
            fileName = Path.GetFileName(uri.LocalPath);
        }
        else
        {
            // Falls back to "result" when no file name is given.
            fileName = !string.IsNullOrEmpty(dlData.fileName) ? dlData.fileName : "result";
            if (dlData.data == null)
            {
                Logger.LogError("Data array is undefined!\n");
                NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.resourceNotDefined", 3f),
                    NotificationSkin.Basic, true, transform.GetSiblingIndex());
                // Without a URL or bytes there is nothing to save, so the notification reports an
                // error and removes itself.
                Destroy(gameObject);
                return;
            }
            resourceBytes = dlData.data;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (m_button != null)
        {
            // Clears the click handler added in SetButtonCallback.
            m_button.onValueChanged.RemoveAllListeners();
        }
    }
}
