/*
 * Loading notification that shows a wheel and can be dismissed with its cancel button. When an
 * export finishes, OnExportEnd replaces it with either an error, a download notification or a
 * timed info notification. In every case where this object still exists, it then destroys itself.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

public class NotificationManagerLoading : NotificationManager
{
    public RectTransform loadingWheelPlaceHolder;
    public GameObject cancelGO;

    Button m_cancelButton;

    public override void Awake()
    {
        base.Awake();

        m_cancelButton = GetComponentInChildren<Button>();

        if (loadingWheelPlaceHolder != null)
        {
            // The wheel is only created when a placeholder is assigned.
            UIMainController.Instance.LoadingWheelController.Create(loadingWheelPlaceHolder);
        }

        SetCancelButtonCallback();
    }

    public void SetCancelButtonCallback()
    {
        // Cancelling destroys the whole notification, which makes OnExportEnd return early later.
        m_cancelButton.onClick.AddListener(delegate () { Destroy(gameObject); });
    }

    public override void SetNotification(NotificationData data, bool localize = true)
    {
        var loadData = data as NotificationDataLoading;
        // Cancel visibility is set from the data before base handling, and assumes the data is
        // NotificationDataLoading.
        cancelGO.SetActive(loadData.cancellable);

        base.SetNotification(data, localize);
    }

    public void OnExportEnd(bool success, string url, ExportType type)
    {
        // Unity's overloaded equality treats a destroyed object as null, so a cancelled
        // notification ignores the export result.
        if (this == null)
        {
            return;
        }

        if (!success)
        {
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.export.error", 3f),
                NotificationSkin.Basic, true, -1);
        }
        else
        {
            string notifText = null;
            // Types not listed here leave notifText null.
            switch (type)
            {
                case ExportType.PDF:
                    notifText = "guideline.3d.notification.downloadPDF";
                    break;
                case ExportType.PNG:
                    notifText = "guideline.3d.notification.downloadZip";
                    break;
                case ExportType.PNG_BATCHES:
                    notifText = "guideline.3d.notification.PNGBatchesExportSent";
                    break;
                case ExportType.PPT:
                    notifText = "guideline.3d.notification.downloadPPT";
                    break;
                case ExportType.BLUEPRINT:
                    notifText = "guideline.3d.notification.downloadBlueprint";
                    break;
                case ExportType.EXCEL:
                    notifText = "guideline.3d.notification.downloadExcel";
                    break;
                case ExportType.SNAPSHOT:
                    notifText = "guideline.3d.notification.downloadZip";
                    break;
                case ExportType.PNGHD:
                    notifText = "guideline.3d.notification.HDexportSent";
                    break;
            }

            Logger.Log(type + " export done!");
            // PNGHD and PNG_BATCHES produce no file to fetch here, so they get a 10 second info
            // message instead of a download notification.
            if (type != ExportType.PNGHD && type != ExportType.PNG_BATCHES)
            {
                var dlNotifMgr = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataDownload(notifText, url), NotificationSkin.Download,
                    true, transform.GetSiblingIndex()) as NotificationManagerDownload;
                // The type is set after creation and is read later, when the user clicks.
                dlNotifMgr.FinishedExportType = type;
            }
            else
            {
                NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Info, notifText, 10f),
                    NotificationSkin.Basic, true, -1);
            }
        }

        Destroy(gameObject);
    }
}
