/*
 * Drives the turnover side panel: it mirrors the singleton TurnoverController's zone list as
 * ZoneItemController rows, binds two toggles to the controller's ShowZones and ShowColors values,
 * and shows a summary of the loaded sales data as labelled rows. Awake subscribes to the
 * controller's events and OnDestroy unsubscribes, so events raised after the panel is destroyed do
 * not reach it. The last summary is kept in a static field, so a panel created later redisplays it
 * at once. The panel also owns a legend object on the main canvas, which is created in Awake and
 * destroyed with the panel.
 */
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class PanelTurnoverController : MonoBehaviour
    {
        public ZoneItemController template;
        public Transform zoneListContent;
        public Toggle showZones;
        public Toggle showTurnovers;

        // Gameobjects
        public GameObject dataGO;
        public GameObject marketGO;
        public GameObject storeGO;
        public GameObject distributorGO;
        public GameObject countryGO;
        public GameObject timeframeGO;
        public GameObject zoneGO;
        public GameObject fromGO;
        public GameObject toGO;

        // Fields
        private Text dataText;
        private Text marketText;
        private Text storeText;
        private Text distributorText;
        private Text countryText;
        private Text timeframeText;
        private Text zoneText;
        private Text fromText;
        private Text toText;

        public GameObject turnoverLegendPrefab;
        private GameObject turnoverLegendGO;

        public static bool IsSummarySet = false;
        /// <summary>
        /// Static so it outlives this panel; it stays null until the first OnSummaryChanged.
        /// </summary>
        private static Dictionary<string, string> Summary;
        private LORREDORWindowVerticalContent windowContent;
        private TurnoverController _tc;

        #region UnityMethods
        private void Awake()
        {
            _tc = TurnoverController.GetInstance();

            _tc.ShowColors.Value = true;
            _tc.ShowFetchLoading.OnValueChanged += OnShowFetchLoading;

            _tc.OnZoneListChanged += OnZoneListChanged;
            _tc.OnSummaryChanged += OnSummaryChanged;


            // Show zones toggle
            showZones.isOn = _tc.ShowZones.Value;
            showZones.onValueChanged.AddListener(delegate (bool x)
            {
                if (_tc != null) _tc.ShowZones.Value = x;
            });

            // Show turnovers toggle
            showTurnovers.isOn = _tc.ShowColors.Value;
            showTurnovers.onValueChanged.AddListener(delegate (bool x)
            {
                if (_tc != null) _tc.ShowColors.Value = x;
            });

            // Instantiate existing Zones from Controller
            List<Zone> zones = _tc.GetZones();
            for (int i = 0; i < zones.Count; i++)
            {
                ZoneItemController zic = InstantiateZoneTemplate();
                // Rows are created in the controller's zone order, which
                // OnZoneListChangedNextFrame relies on when it updates rows by child index.
                zic.Init(zones[i].id, zones[i].name, zones[i].Color, Convert.ToString(zones[i].percent));
            }

            // The summary Text fields must be found before OnSummaryChanged writes into them.
            GetSummaryTexts();
            if (Summary == null)
            {
                UndisplaySummary();

            }

            else
            {
                OnSummaryChanged(Summary);
            }

            turnoverLegendGO = Instantiate(turnoverLegendPrefab, UI.Interface.UIMainController.Instance.MainCanvas.transform);
            // The legend sits 110 units above its anchor on the main canvas, outside this panel,
            // which is why OnDestroy destroys it explicitly.
            turnoverLegendGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 110);
            windowContent = transform.GetComponentInChildren<LORREDORWindowVerticalContent>();
        }

        private void OnDestroy()
        {
            _tc.ShowFetchLoading.OnValueChanged -= OnShowFetchLoading;
            _tc.OnZoneListChanged -= OnZoneListChanged;
            _tc.OnSummaryChanged -= OnSummaryChanged;
            Destroy(turnoverLegendGO);
        }
        #endregion UnityMethods

        #region PrivateMethods

        /// <summary>
        /// In each summary row the value Text is taken to be the first Text that is empty in the
        /// prefab, which tells it apart from the non-empty ones; First throws if a row has no empty
        /// Text.
        /// </summary>
        private void GetSummaryTexts()
        {
            Text[] sqdf = this.dataGO.GetComponentsInChildren<Text>();
            this.dataText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.marketGO.GetComponentsInChildren<Text>();
            this.marketText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.storeGO.GetComponentsInChildren<Text>();
            this.storeText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.distributorGO.GetComponentsInChildren<Text>();
            this.distributorText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.countryGO.GetComponentsInChildren<Text>();
            this.countryText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.zoneGO.GetComponentsInChildren<Text>();
            this.zoneText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.timeframeGO.GetComponentsInChildren<Text>();
            this.timeframeText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.fromGO.GetComponentsInChildren<Text>();
            this.fromText = sqdf.First(x => string.IsNullOrEmpty(x.text));
            sqdf = this.toGO.GetComponentsInChildren<Text>();
            this.toText = sqdf.First(x => string.IsNullOrEmpty(x.text));
        }
        
        [UsedImplicitly]
        public void OnClickAddZone()
        {
            // The new row is left blank here; it gets its id, name, colour and percent only when
            // OnZoneListChanged re-initialises rows by child index.
            InstantiateZoneTemplate();
            _tc.RegisterNewZone();

            showZones.isOn = true;
        }

        public ZoneItemController InstantiateZoneTemplate()
        {
            return Instantiate(this.template, zoneListContent);
        }

        /// <summary>
        /// Waits one frame so that added rows exist and destroyed ones, which Unity removes only at
        /// the end of the frame, are gone; row i is then set from zone i. zoneListContent needs at
        /// least as many children as there are zones, or GetChild throws.
        /// </summary>
        private IEnumerator OnZoneListChangedNextFrame()
        {
            // Wait next frame for transform instanciation
            yield return null;

            List<Zone> zones = _tc.GetZones();
            for (int i = 0; i < zones.Count; i++)
            {
                zoneListContent.GetChild(i).GetComponent<ZoneItemController>().Init(zones[i].id, zones[i].name, zones[i].Color, Convert.ToString(zones[i].percent));
            }
        }

        private void OnZoneListChanged()
        {
            StartCoroutine(OnZoneListChangedNextFrame());
        }

        private void UndisplaySummary()
        {
            dataGO.SetActive(false);
            marketGO.SetActive(false);
            storeGO.SetActive(false);
            distributorGO.SetActive(false);
            countryGO.SetActive(false);
            zoneGO.SetActive(false);
            timeframeGO.SetActive(false);
            fromGO.SetActive(false);
            toGO.SetActive(false);
        }

        /// <summary>
        /// Everything is hidden first, then only the rows whose key appears in the summary are
        /// shown. Keys are matched case-sensitively and unknown keys are ignored. For example,
        /// {"Market": "a", "From": "b"} leaves only the market and from rows visible.
        /// </summary>
        private void OnSummaryChanged(Dictionary<string, string> summary)
        {
            UndisplaySummary();

            foreach (string key in summary.Keys)
            {
                switch (key)
                {
                    case "Data":
                        dataText.text = summary[key];
                        dataText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Market":
                        marketText.text = summary[key];
                        marketText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Store":
                        storeText.text = summary[key];
                        storeText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Distributor":
                        distributorText.text = summary[key];
                        distributorText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Country":
                        countryText.text = summary[key];
                        countryText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Zone":
                        zoneText.text = summary[key];
                        zoneText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "Timeframe":
                        timeframeText.text = summary[key];
                        timeframeText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "From":
                        fromText.text = summary[key];
                        fromText.transform.parent.gameObject.SetActive(true);
                        break;
                    case "To":
                        toText.text = summary[key];
                        toText.transform.parent.gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            }

            // windowContent is assigned at the end of Awake, so the call made from Awake skips
            // this refresh.
            if (windowContent)
            {
                windowContent.Refresh();
            }

            // Cached statically so the next panel created can redisplay it in Awake.
            IsSummarySet = true;
            Summary = summary;
        }

        [UsedImplicitly]
        public void OnClickConfigureSalesData()
        {
            // Opens the turnover import popup in OkCancel mode.
            PopupContext popupContext = new PopupContext();
            popupContext.mode = PopupContext.Mode.OkCancel;
            UIMainController.Instance.DisplayPopup(popupContext, PopupSkin.TurnoverImport);
        }

        private void OnShowFetchLoading(bool state)
        {
            Debug.LogWarning("implement loading sign on turnover panel, show=" + state);
        }
    }
    #endregion
}
