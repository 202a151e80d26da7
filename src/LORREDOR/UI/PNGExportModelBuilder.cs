/*
 * Builds a PNG export request from a dialog. Toggles choose whether the main authoring view, the
 * user waypoint cameras, or both are shot, and whether the HD raycaster is used. On generate,
 * these settings plus the export camera and UI settings go into a model created by an injected
 * factory. Camera ids are then split into batches, and an export handler for the session element
 * is started behind a loading notification that can cancel it. Init receives the dependencies by
 * injection, and Start wires the listeners.
 */
using System.Collections.Generic;
using System.Linq;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class PNGExportModelBuilder : MonoBehaviour
    {
        [SerializeField] public Toggle shootMainAuthoringCameraToggle;
        [SerializeField] public Toggle shootUserAuthoringCameraToggle;
        [SerializeField] public Toggle useHDRaycasterToggle;

        [SerializeField] public Button generate;
        [SerializeField] public Button closeButton;

        private IPNGExportModel _pngExportModel;

        private ExportHandlerFactory _exportHandlerFactory;

        private ISessionInfo _sessionInfo;

        private const int CAMERAS_THRESHOLD = 20;

        private const int MAX_CAMERA_PER_BATCH = 15;

        [Inject, UsedImplicitly]
        private void Init(
            ExportModelFactory<IPNGExportModel> pngExportModelFactory,
            ExportHandlerFactory exportHandlerFactory,
            ISessionInfo sessionInfo)
        {
            _pngExportModel = pngExportModelFactory.Create();
            _exportHandlerFactory = exportHandlerFactory;
            _sessionInfo = sessionInfo;
        }

        private void AddListeners()
        {
            // The generate button stays visible only while at least one of the two camera toggles
            // is on.
            shootMainAuthoringCameraToggle.onValueChanged.AddListener(
                activated => { generate.gameObject.SetActive(activated | shootUserAuthoringCameraToggle.isOn); });

            shootUserAuthoringCameraToggle.onValueChanged.AddListener(
                activated => { generate.gameObject.SetActive(activated | shootMainAuthoringCameraToggle.isOn); });

            generate.onClick.AddListener(() =>
            {
                _pngExportModel.SetUseMainAuthoringCamera(shootMainAuthoringCameraToggle.isOn);
                _pngExportModel.SetUseUserAuthoringCameras(shootUserAuthoringCameraToggle.isOn);
                _pngExportModel.SetUseHdRaycaster(useHDRaycasterToggle.isOn);
                _pngExportModel.SetExportCamera(GuidelineManager.GetInstance().GetExportCamera());
                _pngExportModel.SetUISettings(GuidelineManager.GetInstance().GetExportUISettings());

                List<List<string>> cameraIdsBatches = TryCreateBatches(
                    ((GuidelineCameraController) CameraController.Main).GetAnimWaypoints(),
                    shootMainAuthoringCameraToggle.isOn,
                    shootUserAuthoringCameraToggle.isOn);

                _pngExportModel.SetCameraIdsBatches(cameraIdsBatches);

                // A zip is used only outside V5 sessions, and only when the ids were split into
                // more than one batch.
                bool useZip = !_sessionInfo.IsV5 && cameraIdsBatches.Count > 1;

                SendExportPNG(_pngExportModel, useZip);
            });

            closeButton.onClick.AddListener(() => { Destroy(gameObject); });
        }

        private List<List<string>> TryCreateBatches(List<CameraWayPoint> cameraWaypoints, bool useMainCamera,
            bool useUserCameras)
        {
            List<string> cameraIds = new List<string>();

            if (useUserCameras)
            {
                // User waypoint ids are their list indices as strings, "0" to "n-1"; the main view
                // id is appended after them.
                cameraIds = Enumerable.Range(0, cameraWaypoints.Count).ToList()
                    .ConvertAll(x => x.ToString()).ToList();
            }

            if (useMainCamera)
            {
                cameraIds.Add("Camera_Authoring_View");
            }

            List<List<string>> cameraIdsBatches = new List<List<string>>();
            // Up to 20 ids go into a single batch. Above that, the ids are split into count / 15
            // batches, rounded up.
            if (cameraIds.Count <= CAMERAS_THRESHOLD)
            {
                cameraIdsBatches.Add(cameraIds);
                return cameraIdsBatches;
            }

            int elementsMod = cameraIds.Count % MAX_CAMERA_PER_BATCH;
            int numOfBatches = cameraIds.Count / MAX_CAMERA_PER_BATCH + (elementsMod > 0 ? 1 : 0);
            // Example with 21 ids: the remainder is 6, so there are 2 batches. The average is
            // RoundToInt(10.5) = 10, since Unity rounds halves to even. The first batch takes ids
            // 0..9 and the last batch takes the remaining 11.
            int avgElementsPerBatch = Mathf.RoundToInt(cameraIds.Count / (float) numOfBatches);
            for (int i = 0; i < numOfBatches; i++)
            {
                List<string> batch;
                int startIndex = i * avgElementsPerBatch;
                // The last batch takes every id from its start index to the end, which absorbs the
                // rounding difference of the average.
                if (i == numOfBatches - 1 && cameraIds.Count - startIndex != avgElementsPerBatch)
                {
                    batch = cameraIds.GetRange(i * avgElementsPerBatch, cameraIds.Count - startIndex);
                }
                else
                {
                    batch = cameraIds.GetRange(i * avgElementsPerBatch, avgElementsPerBatch);
                }

                cameraIdsBatches.Add(batch);
            }

            return cameraIdsBatches;
        }

        private void SendExportPNG(IPNGExportModel exportModel, bool useBatches)
        {
            // The HD toggle overrides the batch choice; batching only picks between PNG_BATCHES
            // and PNG.
            ExportType exportType = useHDRaycasterToggle.isOn ? ExportType.PNGHD :
                useBatches ? ExportType.PNG_BATCHES : ExportType.PNG;

            var notify = (NotificationManagerLoading) NotificationFactory.NotificationController
                .DisplayNotification(new NotificationDataLoading("guideline.3d.notification.generatingZip"), NotificationSkin.Loading, true);

            IExportHandler exportHandler = _exportHandlerFactory.Create(_sessionInfo.ElementId, exportType);
            // Destroying the loading notification cancels the export, and the notification's
            // OnExportEnd is passed as the completion callback.
            notify.OnDestroyEvent += exportHandler.CancelExport;
            exportHandler.CreateExport(exportModel, notify.OnExportEnd);
        }

        private void SetDefaultValues()
        {
            // Invoking the events runs only the listeners, not the toggles' own state, so the
            // generate button starts visible.
            shootMainAuthoringCameraToggle.onValueChanged.Invoke(true);
            shootUserAuthoringCameraToggle.onValueChanged.Invoke(true);
        }

        private void Start()
        {
            AddListeners();
            SetDefaultValues();
            ShowHDToggleForLORREDORUser();
        }

        private void ShowHDToggleForLORREDORUser()
        {
            // The HD option is offered only when IsLORREDORUser returns true.
            useHDRaycasterToggle.gameObject.SetActive(GuidelineManager.GetInstance().IsLORREDORUser());
        }

        private void Destroy()
        {
            generate.onClick.RemoveAllListeners();
            closeButton.onClick.RemoveAllListeners();
        }
    }
}
