/*
 * Drives a blueprint export dialog. Six dropdowns each write their choice into a two-item export
 * request or into an export config, and the generate button sends that request to an export
 * handler. Awake creates both request items and the config and registers the static instance.
 * Start then wires the listeners and only afterwards pushes default values through them, so every
 * field is filled before the user acts. On generate, the scene's global states are combined with
 * the config and serialized into the second item, and the request, with the guideline id item
 * first, goes to SendBlueprintExport, which ties a loading notification to the export's lifetime.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI
{
    public class BlueprintExportModelBuilder : MonoBehaviour
    {
        public enum ExportModuleChoice
        {
            yes,
            no
        }

        public enum DpiResolutionPreset
        {
            low,
            average,
            high
        }

        public enum ShootAnglePreset
        {
            front,
            diving,
            top
        }

        public enum UseShadeIndexedCaptionChoice
        {
            yes,
            no
        }

        public const string LAYOUT_LISTINGTEXT = "LAYOUT_LISTINGTEXT";
        public const string LAYOUT_LISTINGTILE = "LAYOUT_LISTINGTILE";
        public const string ORIENTATION_PORTRAIT = "portrait";
        public const string ORIENTATION_LANDSCAPE = "landscape";
        public const string QUALITY_HIGH = "high";
        public const string QUALITY_MEDIUM = "medium";
        public const string QUALITY_LOW = "low";
        
        /// <summary>
        /// Item with key "0" that carries the session's element id; it is added first to every
        /// request.
        /// </summary>
        private ExportModelV4.guidelineIdItem blueprintExportModelItem1;
        /// <summary>
        /// Item with key "1" that holds the dropdown choices as text plus the serialized global
        /// states; the listeners write into it directly.
        /// </summary>
        private BlueprintExportModelV4.blueprintExportItem blueprintExportModelItem2;

        public Dropdown shootAngleDD;
        public Dropdown exportQualityDD;
        public Dropdown exportTypeDD;
        public Dropdown displayTextOnDD;
        public Dropdown displayModuleCodeDD;
        public Dropdown useShadeIndexDD;

        public Button generate;
        public Button closeButton;

        /// <summary>
        /// Looked up on the main camera in Awake and used only to read the DPI of each render
        /// quality.
        /// </summary>
        BlueprintCameraMode cameraMode;
        /// <summary>
        /// Holds the choices that travel inside the global states rather than as separate item
        /// fields; the display text, module code and shade index listeners fill it.
        /// </summary>
        BlueprintGlobalStates.ExportConfigInfo config;
        private static BlueprintExportModelBuilder instance;
        private ExportHandlerFactory _exportHandlerFactory;
        private ISessionInfo _sessionInfo;

        [Inject, UsedImplicitly]
        private void Init(ExportHandlerFactory exportHandlerFactory, ISessionInfo sessionInfo)
        {
            _exportHandlerFactory = exportHandlerFactory;
            _sessionInfo = sessionInfo;
        }

        public BlueprintGlobalStates.ExportConfigInfo ExportConfig
        {
            get { return this.config; }
        }

        public static BlueprintExportModelBuilder Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Maps an angle preset to degrees: front 0, diving 30, top 90. Any value outside the enum,
        /// such as a cast dropdown index 5, also falls back to 30.
        /// </summary>
        public int ExportShootAngleValue(ShootAnglePreset index)
        {
            switch (index)
            {
                case BlueprintExportModelBuilder.ShootAnglePreset.front:
                    return 0;
                case BlueprintExportModelBuilder.ShootAnglePreset.diving:
                    return 30;
                case BlueprintExportModelBuilder.ShootAnglePreset.top:
                    return 90;
                default:
                    return 30;
            }
        }

        /// <summary>
        /// Reads the DPI from the camera mode's render config for the chosen quality. If the main
        /// camera or the camera mode is missing, or the index is not one of the three presets, it
        /// returns 35.
        /// </summary>
        private int ExportDpiResolutionValue(DpiResolutionPreset dpiResolution)
        {
            if (CameraController.Main != null && this.cameraMode != null)
                switch (dpiResolution)
                {
                    case DpiResolutionPreset.low:
                        return this.cameraMode.GetRenderConfig(BluePrintEffect.RenderQuality.Low).exportDpiResolution;
                    case DpiResolutionPreset.average:
                        return this.cameraMode.GetRenderConfig(BluePrintEffect.RenderQuality.Average).exportDpiResolution;
                    case DpiResolutionPreset.high:
                        return this.cameraMode.GetRenderConfig(BluePrintEffect.RenderQuality.High).exportDpiResolution;
                }

            return 35;
        }

        private void ShootAngleDropDownListener(int index)
        {
            // The dropdown index is cast straight to the enum, so the option order must match it;
            // index 2 gives "90,0,0", a rotation around the first axis only.
            this.blueprintExportModelItem2.rotation.Val = this.ExportShootAngleValue((ShootAnglePreset)index).ToString() + ",0,0";
        }

        private void ExportQualityDropDownListener(int index)
        {
            // Stores the resolution as text; with the default index 1 this is the DPI of the
            // average render config.
            this.blueprintExportModelItem2.resolution.Val = this.ExportDpiResolutionValue((DpiResolutionPreset)index).ToString();
        }

        private void ExportTypeDropDownListener(int index)
        {
            // The export type is sent as the lowercased enum name, so the dropdown options must
            // follow the order of BlueprintExportType.
            this.blueprintExportModelItem2.exportType.Val = ((BlueprintExportType)index).ToString().ToLower();
        }

        private void DisplayTextOnDropDownListener(int index)
        {
            // Written both as text in the request and as the enum in the config that is serialized
            // with the global states.
            this.blueprintExportModelItem2.displayTextOn.Val = ((BlueprintExportedItemTypes)index).ToString().ToLower();

            this.config.ExportedItemTypes = (BlueprintExportedItemTypes)index;
        }

        private void DisplayModuleCodeDropDownListener(int index)
        {
            // Index 0 maps to "yes" and sets ExportModules true; any other index turns it off.
            this.blueprintExportModelItem2.displayModuleCode.Val = ((ExportModuleChoice)index).ToString().ToLower();

            this.config.ExportModules = index == 0;
        }

        private void UseShadeIndexDropDownListener(int index)
        {
            // Only the config is touched here; the choice reaches the request when generate
            // serializes the global states.
            this.config.UseShadeIndexedCaption = index == 0;
        }

        private void AddListeners()
        {
            this.shootAngleDD.onValueChanged.AddListener(this.ShootAngleDropDownListener);
            this.exportQualityDD.onValueChanged.AddListener(this.ExportQualityDropDownListener);
            this.exportTypeDD.onValueChanged.AddListener(this.ExportTypeDropDownListener);
            this.displayTextOnDD.onValueChanged.AddListener(this.DisplayTextOnDropDownListener);
            this.displayModuleCodeDD.onValueChanged.AddListener(this.DisplayModuleCodeDropDownListener);
            this.useShadeIndexDD.onValueChanged.AddListener(this.UseShadeIndexDropDownListener);
            
            // Each click builds a new request from the current item state, so repeated clicks send
            // repeated exports with the same items.
            this.generate.onClick.AddListener(delegate {
                // add global states
                BlueprintGlobalStates BlueprintGlobalStates = new BlueprintGlobalStates(GuidelineManager.GetInstance().GetSceneGlobalStates(false));
                BlueprintGlobalStates.BlueprintExportConfig = this.ExportConfig;
                // Angle brackets of the serialized states are turned into entity text before
                // storing, so the whole document lands in Val as one plain string.
                this.blueprintExportModelItem2.globalStates.Val = BlueprintGlobalStates.Serialize().Replace("<", "&lt;").Replace(">", "&gt;");
                BlueprintExportModelV4 blueprintExportModel = new BlueprintExportModelV4();

                blueprintExportModel.items.Add(this.blueprintExportModelItem1);
                blueprintExportModel.items.Add(this.blueprintExportModelItem2);
                
                this.SendBlueprintExport(blueprintExportModel);
            });
            
            this.closeButton.onClick.AddListener(delegate {
                // Close removes the whole dialog object.
                Destroy(this.gameObject);
            });
        }

        private void SendBlueprintExport(IExportModel exportModel)
        {
            NotificationManager notif;
            // Index 0 of the export type dropdown picks the PDF loading message; every other index
            // picks the zip message.
            if (exportTypeDD.value == 0)
                notif = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataLoading("guideline.3d.notification.generatingPDF"), NotificationSkin.Loading, true);
            else
                notif = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataLoading("guideline.3d.notification.generatingZip"), NotificationSkin.Loading, true);

            var result = _exportHandlerFactory.Create(_sessionInfo.ElementId, ExportType.BLUEPRINT);
            // Destroying the loading notification cancels the running export.
            notif.OnDestroyEvent += result.CancelExport;
            // Completion is reported to the notification's OnExportEnd; the cast requires
            // DisplayNotification to return a loading manager for the Loading skin.
            result.CreateExport(exportModel, new Action<bool, string, ExportType>(((NotificationManagerLoading)notif).OnExportEnd));
        }

        private void SetDefaultValues()
        {
            // The listeners are invoked by hand first because a Dropdown raises onValueChanged
            // only when its value actually changes. If a dropdown already sits on the default
            // index, assigning value alone would leave the request and config unfilled.
            this.shootAngleDD.onValueChanged.Invoke(0);
            this.exportQualityDD.onValueChanged.Invoke(1);
            this.exportTypeDD.onValueChanged.Invoke(0);
            this.displayTextOnDD.onValueChanged.Invoke(0);
            this.displayModuleCodeDD.onValueChanged.Invoke(0);
            this.useShadeIndexDD.onValueChanged.Invoke(0);

            // The dropdowns are then set to show the same defaults.
            shootAngleDD.value = 0;
            exportQualityDD.value = 1;
            exportTypeDD.value = 0;
            displayTextOnDD.value = 0;
            displayModuleCodeDD.value = 0;
            useShadeIndexDD.value = 0;

            // The fixed type and key strings identify each item in the request; item2 also gets
            // the user's language and fixed grouping, market and turnover flags.
            this.blueprintExportModelItem1.type = "int";
            this.blueprintExportModelItem1.key = "0";
            this.blueprintExportModelItem1.val = _sessionInfo.ElementId;

            this.blueprintExportModelItem2.type = "Guideline_Export_Config_Blueprint";
            this.blueprintExportModelItem2.key = "1";
            this.blueprintExportModelItem2.localeCode.Val = _sessionInfo.UserLanguageString;
            this.blueprintExportModelItem2.groupById.Val = "true";
            this.blueprintExportModelItem2.marketId.Val = "0";
            this.blueprintExportModelItem2.showTurnoverValue.Val = "true";
            this.blueprintExportModelItem2.showTurnoverPercentage.Val = "true";
        }

        private void Awake()
        {
            // Both items and the config must exist before Start, because SetDefaultValues writes
            // into them through the listeners.
            this.blueprintExportModelItem1 = new ExportModelV4.guidelineIdItem();
            this.blueprintExportModelItem2 = new BlueprintExportModelV4.blueprintExportItem();

            // Requires CameraController.Main to be set when the dialog wakes; if the component is
            // absent, DPI lookups return 35.
            this.cameraMode = CameraController.Main.GetComponent<BlueprintCameraMode>();
            this.config = new BlueprintGlobalStates.ExportConfigInfo();
            // The static Instance points to the most recently awakened dialog.
            instance = this;
        }

        private void Start()
        {
            // Listeners must be attached before SetDefaultValues invokes them.
            this.AddListeners();
            this.SetDefaultValues();
        }

        private void Destroy()
        {
            // Removes every listener on the six dropdowns and the two buttons, including those
            // added in AddListeners.
            this.shootAngleDD.onValueChanged.RemoveAllListeners();
            this.exportQualityDD.onValueChanged.RemoveAllListeners();
            this.exportTypeDD.onValueChanged.RemoveAllListeners();
            this.displayTextOnDD.onValueChanged.RemoveAllListeners();
            this.displayModuleCodeDD.onValueChanged.RemoveAllListeners();
            this.useShadeIndexDD.onValueChanged.RemoveAllListeners();
            
            this.generate.onClick.RemoveAllListeners();
            this.closeButton.onClick.RemoveAllListeners();
        }
    }
}
