using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Logger = LORREDOR.Logger;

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
            UIMainController.Instance.LoadingWheelController.Create(loadingWheelPlaceHolder);
        }

        SetCancelButtonCallback();
    }

    public void SetCancelButtonCallback()
    {
        m_cancelButton.onClick.AddListener(delegate () { Destroy(gameObject); });
    }

    public override void SetNotification(NotificationData data, bool localize = true)
    {
        var loadData = data as NotificationDataLoading;
        cancelGO.SetActive(loadData.cancellable);

        base.SetNotification(data, localize);
    }

    public void OnExportEnd(bool success, string url, ExportType type)
    {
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
            switch (type)
            {
                case ExportType.pdf:
                    notifText = "guideline.3d.notification.downloadPDF";
                    break;
                case ExportType.zip:
                    notifText = "guideline.3d.notification.downloadZip";
                    break;
                case ExportType.blueprint_png:
                    notifText = "guideline.3d.notification.PNGBatchesExportSent";
                    break;
                case ExportType.pptTemplate:
                    notifText = "guideline.3d.notification.downloadPPT";
                    break;
                case ExportType.blueprint:
                    notifText = "guideline.3d.notification.downloadBlueprint";
                    break;
                case ExportType.bom:
                    notifText = "guideline.3d.notification.downloadExcel";
                    break;
                case ExportType.snapshots:
                    notifText = "guideline.3d.notification.downloadZip";
                    break;
                case ExportType.HDexport:
                    notifText = "guideline.3d.notification.HDexportSent";
                    break;
            }

            Logger.Log(type + " export done!");
            if (type != ExportType.HDexport && type != ExportType.blueprint_png)
            {
                var dlNotifMgr = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataDownload(notifText, url), NotificationSkin.Download,
                    true, transform.GetSiblingIndex()) as NotificationManagerDownload;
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
