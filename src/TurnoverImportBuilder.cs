/*
 * Builds a turnover data request from a chain of dropdowns: the user picks a dataset, then values
 * for each segmentation its filter exposes, then a start and end date, and Generate serializes the
 * choices to JSON, passes them to TurnoverController and destroys the panel. Every pick or
 * deletion updates two things in step: the XML data filter that scopes later service queries, and
 * the turnoverDatas object that becomes the JSON. Segmentation value lists are fetched one at a
 * time from a queue that Update drains. Once each listed segmentation has a picked value, Update
 * asks for the periods that fill the date dropdowns. numberOfUnsetSegmentationValue and
 * ItemController's per-granularity counts track that state, and hiding dateGO is what lets Update
 * query the periods again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI;

public class TurnoverImportBuilder : MonoBehaviour
{
    public ItemController template;
    /// <summary>
    /// Every item AddToScrollbar creates for a pick, kept so CleanScrollbars can destroy them all
    /// when another dataset with granularities is chosen.
    /// </summary>
    private List<ItemController> scrollBarItemList;
    public Transform storeListContent;
    public Transform marketListContent;
    public Transform countryListContent;
    public Transform distributorListContent;
    public Transform zoneListContent;
    public Transform timeframeListContent;

    /// <summary>
    /// Collects the dataset, picked segmentation values, dates and store count, and is serialized
    /// to JSON on Generate. ResetTurnoverDatas replaces it whenever a dataset with granularities is
    /// chosen.
    /// </summary>
    private TurnoverDatasJson turnoverDatas;

    /// <summary>
    /// One filter per dataset, in the same order the dataset names were added to dataFieldDD, so a
    /// dropdown index picks its filter directly.
    /// </summary>
    private Turnover_Data_Filter_VO[] turnoverDataFilters;
    /// <summary>
    /// False until the first dataset pick, which takes the extra pass in DataDropDownListener that
    /// drops option 0.
    /// </summary>
    private bool dataValuesSelected = false;

    private Turnover_Data_Filter_VO currentDataFilter;
    /// <summary>
    /// XML form of the current filter. Each pick or deletion replaces it with the document the
    /// service returns, and a non-null value is what lets Update send requests at all.
    /// </summary>
    private XmlDocument currentDataFilterXmlDocument;
    private string currentMarketSegmentationValue;
    private string currentStoreSegmentationValue;
    private string currentDistributorSegmentationValue;
    private string currentCountrySegmentationValue;
    private string currentZoneSegmentationValue;
    private string currentTimeframeSegmentationValue;
    /// <summary>
    /// Either "pos_name" or "pos_code", set when store values arrive. It decides which list and
    /// which filter field a store pick or deletion touches.
    /// </summary>
    private string currentStoreSegmentationType;

    /// <summary>
    /// Pending segmentation value requests, sent one at a time from Update and dequeued in
    /// OnSegmentationValuesAvailable.
    /// </summary>
    private Queue<SegmentationValue> segmentationValueRequests;
    /// <summary>
    /// True while a request is in flight, so Update sends no second one until the response is
    /// handled.
    /// </summary>
    private bool isRequestingSegmentationValue = false;

    /// <summary>
    /// Keys for ItemController.NumberOfItemPerGranularity and each scrollbar item's granularity,
    /// telling which dropdown and list a deleted item belongs to.
    /// </summary>
    public enum Granularity { Market, Country, Distributor, Zone, Store, TimeFrame };

    public Dropdown dataFieldDD;
    public Dropdown marketFieldDD;
    public Dropdown storeFieldDD;
    public Dropdown countryFieldDD;
    public Dropdown distributorFieldDD;
    public Dropdown zoneFieldDD;
    public Dropdown timeframeFieldDD;
    public Dropdown fromYearDD;
    public Dropdown toYearDD;
    public Dropdown fromDayMonthDD;
    public Dropdown toDayMonthDD;

    /// <summary>
    /// Picked values per granularity. JsonUtility writes each public list under its field name, and
    /// pos_code holds codes rather than the labels shown in the dropdown.
    /// </summary>
    [Serializable]
    public class Segmentation
    {
        public List<string> market;
        public List<string> pos_name;
        public List<string> pos_code;
        public List<string> distributor;
        public List<string> country;
        public List<string> zone;
        public List<string> timeframe;

        public Segmentation()
        {
            market = new List<string>();
            pos_name = new List<string>();
            pos_code = new List<string>();
            distributor = new List<string>();
            country = new List<string>();
            zone = new List<string>();
            timeframe = new List<string>();
        }
    }

    /// <summary>
    /// Same shape as Segmentation. In this class each pick adds the same string to both, and each
    /// deletion removes it from both.
    /// </summary>
    [Serializable]
    public class SegmentationLabels
    {
        public List<string> market;
        public List<string> pos_name;
        public List<string> pos_code;
        public List<string> distributor;
        public List<string> country;
        public List<string> zone;
        public List<string> timeframe;

        public SegmentationLabels()
        {
            market = new List<string>();
            pos_name = new List<string>();
            pos_code = new List<string>();
            distributor = new List<string>();
            country = new List<string>();
            zone = new List<string>();
            timeframe = new List<string>();
        }
    }

    /// <summary>
    /// Start and end timestamps written as text by the date listeners; both stay null until a
    /// period is chosen.
    /// </summary>
    [Serializable]
    public class Date
    {
        public string startDate;
        public string endDate;

        public Date()
        {
            startDate = null;
            endDate = null;
        }
    }

    /// <summary>
    /// Root of the JSON payload. The constructor creates every nested object, so listeners can add
    /// to the lists without null checks.
    /// </summary>
    [Serializable]
    public class TurnoverDatasJson
    {
        public string datasetId;
        public string datasetName;
        public Segmentation segmentationValues;
        public SegmentationLabels segmentationValuesLabels;
        public int pointOfSaleCount;
        public Date dates;

        public TurnoverDatasJson()
        {
            segmentationValues = new Segmentation();
            segmentationValuesLabels = new SegmentationLabels();
            dates = new Date();
        }
    }

    /// <summary>
    /// Year text mapped to that year's localized date strings in ascending order, rebuilt by
    /// SetDates for the start dropdowns; monthDayPerEndYear does the same for the end dropdowns.
    /// </summary>
    private Dictionary<string, List<string>> monthDayPerStartYear;
    private Dictionary<string, List<string>> monthDayPerEndYear;
    /// <summary>
    /// (year, localized date string) mapped to the unix timestamp it came from, holding both start
    /// and end dates so a dropdown pick can be turned back into a timestamp.
    /// </summary>
    private Dictionary<CustomDate, double> unixTimestampDictionary;

    /// <summary>
    /// Dataset name mapped to dataset id, used to turn the picked dropdown text into the id stored
    /// in turnoverDatas.
    /// </summary>
    private Dictionary<string, string> dataSet;

    public GameObject dataGO;
    public GameObject marketGO;
    public GameObject storeGO;
    public GameObject countryGO;
    public GameObject distributorGO;
    public GameObject zoneGO;
    public GameObject timeframeGO;
    public GameObject dateGO;
    public GameObject storeCountGO;
    public GameObject noSalesDataLabelGO;
    public GameObject scopeLabelGO;
    
    public Button generate;
    public Button closeButton;

    public Text storeCountLabel;
    /// <summary>
    /// Number of store items currently listed; Generate copies it into pointOfSaleCount.
    /// </summary>
    private int storeCount;

    /// <summary>
    /// Number of the current filter's granularities that still have no picked value. Update fetches
    /// the periods only when it is zero.
    /// </summary>
    private int numberOfUnsetSegmentationValue;


    /// <summary>
    /// On the first call, option 0 is removed and the value is moved down one. The Dropdown value
    /// setter fires onValueChanged when the value changes, so this method runs again with the
    /// shifted index. For example, picking option 3 removes option 0, the same entry is now at
    /// index 2, and the second pass handles index 2.
    /// </summary>
    private void DataDropDownListener(int index)
    {
        if (!dataValuesSelected)
        {
            dataValuesSelected = true;
            dataFieldDD.options.RemoveAt(0);
            dataFieldDD.value = index - 1;
            return;
        }

        // A filter with at least one granularity resets the whole panel and queues value requests.
        // Otherwise the else branch only records the filter and dataset.
        if (turnoverDataFilters != null && turnoverDataFilters[index].granularity != null && turnoverDataFilters[index].granularity.Count > 0)
        {
            currentDataFilter = turnoverDataFilters[index];
            currentDataFilterXmlDocument = ServicesManager.GetDataFilterXmlDocument(currentDataFilter);
            generate.gameObject.SetActive(false);

            // Clears everything tied to the previous dataset: visible segmentation blocks, listed
            // items, store count, pending requests and the payload, so nothing carries over into
            // the new filter.
            UndisplayAllGO();

            CleanScrollbars();
            storeCount = 0;
            storeCountLabel.text = storeCount.ToString();

            numberOfUnsetSegmentationValue = 0;
            segmentationValueRequests.Clear();
            // The in-flight flag is reset together with the queue so requests for the new filter
            // go out at once. A late response for an old request is dropped by the head-of-queue
            // check in Update.
            isRequestingSegmentationValue = false;

            ItemController.Reset();
            ResetTurnoverDatas();
            UndisplayDates();

            string tmpId = null;
            string tmpName = dataFieldDD.options[index].text;
            if (dataSet.TryGetValue(tmpName, out tmpId))
            {

                turnoverDatas.datasetId = tmpId;
                turnoverDatas.datasetName = tmpName;
            }
            else
            {
                Debug.LogWarning("Issue with the selected dataset.");
            }

            // Each known granularity empties its dropdown to the placeholder, queues a value
            // request, keeps the dropdown disabled until values arrive, shows its block and counts
            // as one unset value. Null and unknown names are skipped and not counted.
            foreach (string granularity in currentDataFilter.granularity.Values)
            {
                if (granularity == null) { continue; }

                switch (granularity)
                {
                    // Both store forms fill storeFieldDD; which one applies is recorded when the
                    // values arrive.
                    case "pos_name":
                    case "pos_code":
                        ResetDropdown(storeFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        storeFieldDD.interactable = false;
                        storeGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    case "market":
                        ResetDropdown(marketFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        marketFieldDD.interactable = false;
                        marketGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    case "country":
                        ResetDropdown(countryFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        countryFieldDD.interactable = false;
                        countryGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    case "distributor":
                        ResetDropdown(distributorFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        distributorFieldDD.interactable = false;
                        distributorGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    case "zone":
                        ResetDropdown(zoneFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        zoneFieldDD.interactable = false;
                        zoneGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    case "timeframe":
                        ResetDropdown(timeframeFieldDD, true);
                        segmentationValueRequests.Enqueue(new SegmentationValue(granularity, OnSegmentationValuesAvailable));
                        timeframeFieldDD.interactable = false;
                        timeframeGO.SetActive(true);
                        numberOfUnsetSegmentationValue++;
                        break;
                    default:
                        break;
                }
            }
        }
        else
        {
            // Only the filter and the dataset fields are updated here. Dropdowns, listed items and
            // counters keep their current state.
            currentDataFilter = turnoverDataFilters[index];
            currentDataFilterXmlDocument = ServicesManager.GetDataFilterXmlDocument(currentDataFilter);


            string tmpId = null;
            string tmpName = dataFieldDD.options[index].text;
            if (tmpName != null && dataSet.TryGetValue(tmpName, out tmpId))
            {
                turnoverDatas.datasetId = tmpId;
                turnoverDatas.datasetName = tmpName;
            }
            else
            {
                Debug.LogWarning("Issue with the selected dataset.");
            }
        }
    }



    private void MarketDropDownListener(int index)
    {
        // Index 0 is the "Select a value" placeholder. Resetting the value to 0 below fires this
        // listener again, and this guard ends that call.
        if(index == 0) { return; }

        currentMarketSegmentationValue = marketFieldDD.options[index].text;

        // The count is read before the item is added, so zero means this is the first value for
        // this granularity and one fewer granularity is unset.
        if (ItemController.NumberOfItemPerGranularity[Granularity.Market] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(currentMarketSegmentationValue, Granularity.Market, marketListContent));
        // The picked option leaves the dropdown so it cannot be picked twice. OnDelete appends it
        // again.
        marketFieldDD.options.RemoveAt(index);
        marketFieldDD.value = 0;

        // The filter with this value added becomes the current document that later requests use.
        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentMarketSegmentationValue }, "market");
        turnoverDatas.segmentationValues.market.Add(currentMarketSegmentationValue);
        turnoverDatas.segmentationValuesLabels.market.Add(currentMarketSegmentationValue);

    }

    /// <summary>
    /// Store label shown in the dropdown, shaped "name ( code )", mapped to the pos code it stands
    /// for. It lets picks and deletions work with codes while the list shows labels.
    /// </summary>
    private Dictionary<string, string> _posCodesByDisplayName = new Dictionary<string, string> ();

    /// <summary>
    /// Same steps as the market listener. For pos_code, the label is translated to its code before
    /// it goes into the filter and payload, while the scrollbar item keeps the label.
    /// </summary>
    private void StoreDropDownListener(int index)
    {
        if (index == 0) { return; }

        var selectedDisplay = storeFieldDD.options[index].text;

        if (currentStoreSegmentationType == "pos_name")
        {
            currentStoreSegmentationValue = selectedDisplay;
        }
        else if (currentStoreSegmentationType == "pos_code")
        {
            currentStoreSegmentationValue = _posCodesByDisplayName [selectedDisplay];
        }

        // Hiding dateGO makes Update fetch the periods again with the changed filter, once no
        // granularity is unset.
        UndisplayDates();


        if (ItemController.NumberOfItemPerGranularity[Granularity.Store] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(selectedDisplay, Granularity.Store, storeListContent));
        storeFieldDD.options.RemoveAt(index);
        storeFieldDD.value = 0;

        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentStoreSegmentationValue}, currentStoreSegmentationType);
        
        if (currentStoreSegmentationType == "pos_name")
        {
            turnoverDatas.segmentationValues.pos_name.Add(currentStoreSegmentationValue);
            turnoverDatas.segmentationValuesLabels.pos_name.Add(currentStoreSegmentationValue);
        }
        else if (currentStoreSegmentationType == "pos_code")
        {
            turnoverDatas.segmentationValues.pos_code.Add(currentStoreSegmentationValue);
            turnoverDatas.segmentationValuesLabels.pos_code.Add(currentStoreSegmentationValue);
        }
    }

    /// <summary>
    /// Same steps as the market listener, plus hiding the dates so the periods are fetched again
    /// for the narrower filter.
    /// </summary>
    private void CountryDropDownListener(int index)
    {
        if (index == 0) { return; }

        currentCountrySegmentationValue = countryFieldDD.options[index].text;

        UndisplayDates();

        if (ItemController.NumberOfItemPerGranularity[Granularity.Country] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(currentCountrySegmentationValue, Granularity.Country, countryListContent));
        countryFieldDD.options.RemoveAt(index);
        countryFieldDD.value = 0;

        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentCountrySegmentationValue }, "country");
        turnoverDatas.segmentationValues.country.Add(currentCountrySegmentationValue);
        turnoverDatas.segmentationValuesLabels.country.Add(currentCountrySegmentationValue);

    }

    private void DistributorDropDownListener(int index)
    {
        if (index == 0) { return; }

        currentDistributorSegmentationValue = distributorFieldDD.options[index].text;

        UndisplayDates();

        if (ItemController.NumberOfItemPerGranularity[Granularity.Distributor] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(currentDistributorSegmentationValue, Granularity.Distributor, distributorListContent));
        distributorFieldDD.options.RemoveAt(index);
        distributorFieldDD.value = 0;

        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentDistributorSegmentationValue  }, "distributor");
        turnoverDatas.segmentationValues.distributor.Add(currentDistributorSegmentationValue);
        turnoverDatas.segmentationValuesLabels.distributor.Add(currentDistributorSegmentationValue);

    }

    private void ZoneDropDownListener(int index)
    {
        if (index == 0) { return; }

        currentZoneSegmentationValue = zoneFieldDD.options[index].text;

        UndisplayDates();

        if (ItemController.NumberOfItemPerGranularity[Granularity.Zone] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(currentZoneSegmentationValue, Granularity.Zone, zoneListContent));
        zoneFieldDD.options.RemoveAt(index);
        zoneFieldDD.value = 0;

        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentZoneSegmentationValue }, "zone");
        turnoverDatas.segmentationValues.zone.Add (currentZoneSegmentationValue);
        turnoverDatas.segmentationValuesLabels.zone.Add(currentZoneSegmentationValue);
    }

    private void TimeFrameDropDownListener (int index)
    {
        if (index == 0) { return; }

        currentTimeframeSegmentationValue = timeframeFieldDD.options[index].text;

        UndisplayDates();

        if (ItemController.NumberOfItemPerGranularity[Granularity.TimeFrame] == 0) { numberOfUnsetSegmentationValue--; }
        scrollBarItemList.Add(AddToScrollbar(currentTimeframeSegmentationValue, Granularity.TimeFrame, timeframeListContent));
        timeframeFieldDD.options.RemoveAt(index);
        timeframeFieldDD.value = 0;

        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument, new List<string> { currentTimeframeSegmentationValue }, "timeframe");
        turnoverDatas.segmentationValues.timeframe.Add(currentTimeframeSegmentationValue);
        turnoverDatas.segmentationValuesLabels.timeframe.Add(currentTimeframeSegmentationValue);
    }

    /// <summary>
    /// Fills the start day-month dropdown with the chosen year's dates. The first entry is that
    /// year's earliest because SetDates sorted the timestamps, and its timestamp becomes the start
    /// date.
    /// </summary>
    private void FromYearDropDownListener(int index)
    {
        fromDayMonthDD.ClearOptions();

        if (monthDayPerStartYear != null)
        {
            if (!string.IsNullOrEmpty(fromYearDD.options[index].text))
            {
                if (monthDayPerStartYear.ContainsKey(fromYearDD.options[index].text))
                {
                    List<string> dates = monthDayPerStartYear[fromYearDD.options[index].text];
                    FillDD(dates, fromDayMonthDD);

                    double timestamp;
                    // The key pairs the year with the full localized string, matching how SetDates
                    // built unixTimestampDictionary.
                    if (unixTimestampDictionary.TryGetValue(new CustomDate(fromYearDD.options[index].text, fromDayMonthDD.options[0].text), out timestamp))
                    {
                        turnoverDatas.dates.startDate = timestamp.ToString();
                    }
                }
            }

        }
    }

    /// <summary>
    /// Pairs the year currently shown with the chosen date string to find its timestamp. A string
    /// missing from the dictionary leaves startDate unchanged.
    /// </summary>
    private void FromDayMonthDropDownListener(int index)
    {
        double timestamp;
        if (unixTimestampDictionary.TryGetValue(new CustomDate(fromYearDD.options[fromYearDD.value].text, fromDayMonthDD.options[index].text), out timestamp))
        {
            turnoverDatas.dates.startDate = timestamp.ToString();

        }
    }

    /// <summary>
    /// Mirrors the start-year listener for the end dates. When the first end date resolves to a
    /// timestamp, the Generate button is shown.
    /// </summary>
    private void ToYearDropDownListener(int index)
    {
        toDayMonthDD.ClearOptions();

        if (monthDayPerEndYear != null)
        {
            if (!string.IsNullOrEmpty(toYearDD.options[index].text))
            {
                if (monthDayPerEndYear.ContainsKey(toYearDD.options[index].text))
                {
                    List<string> dates = monthDayPerEndYear[toYearDD.options[index].text];
                    FillDD(dates, toDayMonthDD);

                    double timestamp;
                    if (unixTimestampDictionary.TryGetValue(new CustomDate(toYearDD.options[index].text, toDayMonthDD.options[0].text), out timestamp))
                    {
                        turnoverDatas.dates.endDate = timestamp.ToString();
                        generate.gameObject.SetActive(true);

                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up the end timestamp of the chosen date under the year currently selected in toYearDD.
    /// </summary>
    private void ToDayMonthDropDownListener(int index)
    {

        double timestamp;
        if (unixTimestampDictionary.TryGetValue(new CustomDate(toYearDD.options[toYearDD.value].text, toDayMonthDD.options[index].text), out timestamp))
        {
            turnoverDatas.dates.endDate = timestamp.ToString();
        }
    }

    /// <summary>
    /// Hides Generate and the date block. With dateGO inactive, Update fetches the periods again as
    /// soon as no granularity is unset.
    /// </summary>
    private void UndisplayDates()
    {
        generate.gameObject.SetActive(false);
        dateGO.SetActive(false);
        storeCountGO.SetActive(false);
    }

    private void UndisplayAllGO()
    {
        marketGO.SetActive(false);
        storeGO.SetActive(false);
        countryGO.SetActive(false);
        distributorGO.SetActive(false);
        zoneGO.SetActive(false);
        timeframeGO.SetActive(false);
    }

    /// <summary>
    /// Destroys every listed item's GameObject, then empties the list.
    /// </summary>
    private void CleanScrollbars()
    {
        for (int i = 0; i < scrollBarItemList.Count; i++)
        {
            GameObject.Destroy(scrollBarItemList[i].gameObject);
        }

        scrollBarItemList.Clear();
    }

    private void ResetTurnoverDatas()
    {
        turnoverDatas = new TurnoverDatasJson();
    }

    /// <summary>
    /// Requests the periods for the current filter. The four date dropdowns stay disabled until
    /// FillDD re-enables them, and activating dateGO stops Update from calling this again every
    /// frame.
    /// </summary>
    private void GetFromToValues()
    {
        ServicesManager.GetInstance().GetTurnoverFilteredPeriods(currentDataFilterXmlDocument, OnFilteredPeriodsAvailable);

        fromYearDD.interactable = false;
        toYearDD.interactable = false;
        fromDayMonthDD.interactable = false;
        toDayMonthDD.interactable = false;

        dateGO.SetActive(true);
        storeCountGO.SetActive(true);
    }

    /// <summary>
    /// The optional first entry is the placeholder that the selection listeners treat as "nothing
    /// chosen".
    /// </summary>
    private void ResetDropdown(Dropdown dropdown, bool addEmptyOption = false)
    {
        dropdown.ClearOptions();

        if (addEmptyOption) { dropdown.options.Add(new Dropdown.OptionData() { text = "Select a value" }); }
    }

    /// <summary>
    /// Keeps at most one dateStart element directly under the filter root, marked type="int", and
    /// holding the timestamp as text.
    /// </summary>
    private void AddStartDateToCurrentDataFilter (double date)
    {
        XmlElement root = currentDataFilterXmlDocument.DocumentElement;

        //Check if the data already has start date and remove it if so
        XmlNode oldData = root.SelectSingleNode("dateStart");
        if (oldData != null)
        {
            oldData.ParentNode.RemoveChild(oldData);
        }

        // then create the new data
        XmlElement element1 = currentDataFilterXmlDocument.CreateElement("dateStart");
        XmlAttribute attribute = currentDataFilterXmlDocument.CreateAttribute("type");
        attribute.Value = "int";
        element1.Attributes.Append(attribute);
        element1.InnerText = date.ToString();
        root.AppendChild(element1);
    }

    /// <summary>
    /// Same replacement as for dateStart, applied to the dateEnd element.
    /// </summary>
    private void AddEndDateToCurrentDataFilter(double date)
    {
        XmlElement root = currentDataFilterXmlDocument.DocumentElement;

        //Check if the data already has end date and remove it if so
        XmlNode oldData = root.SelectSingleNode("dateEnd");
        if (oldData != null)
        {
            oldData.ParentNode.RemoveChild(oldData);
        }

        // then create the new data
        XmlElement element1 = currentDataFilterXmlDocument.CreateElement("dateEnd");
        XmlAttribute attribute = currentDataFilterXmlDocument.CreateAttribute("type");
        attribute.Value = "int";
        element1.Attributes.Append(attribute);
        element1.InnerText = date.ToString();
        root.AppendChild(element1);
    }

    /// <summary>
    /// Appends without clearing, so callers clear the dropdown first when they need a fresh list.
    /// It then refreshes the caption and enables the dropdown.
    /// </summary>
    private void FillDD(List<string> marketNames, Dropdown dropdown)
    {
        foreach (string name in marketNames)
        {
            dropdown.options.Add(new Dropdown.OptionData() { text = name });
        }

        dropdown.RefreshShownValue();
        dropdown.interactable = true;
    }

    /// <summary>
    /// Each period holds its start under key 0 and its end under key 1. The outer keys are ignored;
    /// only the order of enumeration fills the arrays.
    /// </summary>
    private void OnFilteredPeriodsAvailable(SerializableDictionary<int, SerializableDictionary<int, double>> periods)
    {
        fromDayMonthDD.ClearOptions();
        fromYearDD.ClearOptions();
        toDayMonthDD.ClearOptions();
        toYearDD.ClearOptions();

        if (periods != null && periods.Count > 0)
        {
            // Starts and ends go into separate arrays that SetDates sorts on their own, so a start
            // is not kept paired with its own end.
            double[] startDates = new double[periods.Count];
            double[] endDates = new double[periods.Count];

            int i = 0;
            foreach (KeyValuePair<int, SerializableDictionary<int, double>> pair in periods)
            {
                startDates[i] = pair.Value[0];
                endDates[i] = pair.Value[1];
                i++;
            }

            SetAvailableDates(startDates, endDates);
        }
        else
        {
            Logger.Log("No periods available with the current filter\n");
        }
    }

    /// <summary>
    /// Start dates must come first: SetDates builds a new unixTimestampDictionary only for
    /// fromYearDD, and the end pass adds to it.
    /// </summary>
    private void SetAvailableDates(double[] startDates, double[] endDates)
    {
        SetDates(startDates, monthDayPerStartYear, fromYearDD);
        SetDates(endDates, monthDayPerEndYear, toYearDD);
    }

    /// <summary>
    /// Dictionary key made of a year string and a full localized date string; two keys match when
    /// both strings are equal.
    /// </summary>
    private class CustomDate
    {
        private string _year;
        private string _dayMonth;

        public CustomDate (string year, string dayMonth)
        {
            _year = year;
            _dayMonth = dayMonth;
        }

        /// <summary>
        /// Compares both strings by value; only other CustomDate keys reach it through the
        /// dictionary.
        /// </summary>
        public override bool Equals(object obj)
        {
            CustomDate other = obj as CustomDate;
            return _year.Equals(other._year) && _dayMonth.Equals(other._dayMonth);
        }

        /// <summary>
        /// Equal pairs always concatenate to the same text and so give the same hash, as a
        /// dictionary requires. Different pairs that collide are told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (_year + _dayMonth).GetHashCode();
        }
    }

    /// <summary>
    /// Groups timestamps by localized year, fills yearDD with the years, records each timestamp
    /// under its (year, date string) key, then selects the first year so its dates load.
    /// </summary>
    public void SetDates(double[] timestamps, Dictionary<string, List<string>> dayMonthPerYear, Dropdown yearDD)
    {
        if (timestamps == null || timestamps.Length == 0)
        {
            Debug.LogError("No dates received");
            return;
        }

        // Sorts a copy in ascending numeric order, so years and each year's dates are listed from
        // earliest to latest and the caller's array stays untouched.
        List<double> tempTimestamps = new List<double>(timestamps);
        tempTimestamps.Sort(delegate(double timestamp1, double timestamp2)
        {
            if (timestamp1 > timestamp2) { return 1; }
            else if (timestamp1 < timestamp2) { return -1; }
            else { return 0; }
        });

        dayMonthPerYear.Clear();
        List<string> years = new List<string>();

        // A new dictionary is made for the start pass or when none exists yet. The end pass adds
        // to the start entries.
        if (yearDD == fromYearDD || unixTimestampDictionary == null) { unixTimestampDictionary = new Dictionary<CustomDate, double>(); }
        for (int i = 0; i < tempTimestamps.Count; i++)
        {
            double timestamp = tempTimestamps[i];
            string localizedDateString = Localizer.GetInstance().UnixTimeStampToLocalizedDate(timestamp);

            // The year is the third '/' segment of the localized string, for example "YYYY" from a
            // "DD/MM/YYYY" shape. A string with fewer than two slashes throws
            // IndexOutOfRangeException.
            string year = localizedDateString.Split('/')[2];

            if (!years.Contains(year))
            {
                years.Add(year);
            }

            if (!dayMonthPerYear.ContainsKey(year))
            {
                List<string> dayMonths = new List<string>();
                dayMonths.Add(localizedDateString);
                dayMonthPerYear.Add(year, dayMonths);
            }
            else
            {
                dayMonthPerYear[year].Add(localizedDateString);
            }

            // When two timestamps localize to the same string, the later one in sorted order,
            // which is the larger, replaces the earlier.
            CustomDate key = new CustomDate(year, localizedDateString);

            if (unixTimestampDictionary.ContainsKey(key))
            {
                unixTimestampDictionary[key] = timestamp;
            }
            else
            {
                unixTimestampDictionary.Add(key, timestamp);
            }
        }

        FillDD(years, yearDD);

        yearDD.value = 0;
        // The value setter fires nothing when the value is already 0, so the listener is invoked
        // directly. This loads the day-month dropdown and records the first date.
        yearDD.onValueChanged.Invoke(0);
    }

    /// <summary>
    /// Dequeuing here matches the response to its request, because Update forwards only responses
    /// for the request at the head of the queue.
    /// </summary>
    private void OnSegmentationValuesAvailable(SerializableDictionary<string, string> dic)
    {
        SegmentationValue segmentationValue = segmentationValueRequests.Dequeue();
        if (dic != null && dic.Values != null)
        {
            List<string> segmentationValues = new List<string>(dic.Values);
            Dropdown dropdownToFill = null;


            switch (segmentationValue.name)
            {
                case "pos_name":
                    dropdownToFill = storeFieldDD;
                    currentStoreSegmentationType = segmentationValue.name;
                    break;
                case "pos_code":
                    dropdownToFill = storeFieldDD;
                    currentStoreSegmentationType = segmentationValue.name;

                    // Labels join the name and the code, for example name "Alpha" with code "42"
                    // becomes "Alpha ( 42 )", and each label is stored to map back to its code.
                    List<string> segmentationValuesWithCodes = new List<string>();
                    foreach (var kvp in dic)
                    {
                        var displayLabel = kvp.Value + " ( " + kvp.Key + " )";
                        segmentationValuesWithCodes.Add(displayLabel);
                        
                        _posCodesByDisplayName[displayLabel] = kvp.Key;
                    }
                    segmentationValues = segmentationValuesWithCodes;
                    break;
                case "market":
                    dropdownToFill = marketFieldDD;
                    break;
                case "distributor":
                    dropdownToFill = distributorFieldDD;
                    break;
                case "country":
                    dropdownToFill = countryFieldDD;
                    break;
                case "zone":
                    dropdownToFill = zoneFieldDD;
                    break;
                case "timeframe":
                    dropdownToFill= timeframeFieldDD;
                    break;
                default:
                    break;
            }

            

            FillDD(segmentationValues, dropdownToFill);
            dropdownToFill.interactable = true;

            // With one value there is nothing to choose, so index 1 (the single value after the
            // placeholder) is picked at once. This runs before the flag below is cleared, so the
            // next queued request already carries this value in the filter.
            if (segmentationValues.Count == 1)
            {
                dropdownToFill.onValueChanged.Invoke(1);
            }
        }
        else
        {
            Debug.LogWarning("No data available for the " + segmentationValue.name + "granularity");
        }

        // Lets Update send the next queued request on a later frame.
        isRequestingSegmentationValue = false;
    }

    /// <summary>
    /// Keeps the names of markets whose id is in DocumentMarketIdList and stops scanning once as
    /// many names as ids are found; for example with 2 ids, the loop ends after the second match.
    /// </summary>
    private void OnMarketIdAvailable(VO_Market[] allMarkets)
    {
        List<string> marketNames = new List<string>();
        List<string> ids = new List<string>(SceneManager.GetInstance().DocumentMarketIdList);

        foreach (VO_Market market in allMarkets)
        {
            if (ids.Contains(market.id))
            {
                marketNames.Add(market.name);
            }

            if (marketNames.Count == ids.Count) { break; }
        }

        FillDD(marketNames, marketFieldDD);
    }

    /// <summary>
    /// Shows the scope and data blocks and fills dataFieldDD with dataset names. When the list is
    /// empty or null, only the no-sales label is shown.
    /// </summary>
    private void OnTurnoverDatasetsAvailable(List<IElement> elements, List<string> unavailableElementIds)
    {
        if (elements != null && elements.Count > 0)
        {
            scopeLabelGO.SetActive(true);
            dataGO.SetActive(true);

            Turnover_Dataset_VO[] tmpTurnoverDatas = new Turnover_Dataset_VO[elements.Count];
            // Filled in element order, so index i of the filters matches the i-th dataset name
            // added to the dropdown.
            turnoverDataFilters = new Turnover_Data_Filter_VO[elements.Count];

            for (int i = 0; i < elements.Count; i++)
            {
                Turnover_Dataset_VO dataset = elements[i] as Turnover_Dataset_VO;

                if (dataset != null)
                {
                    tmpTurnoverDatas[i] = dataset;
                    turnoverDataFilters[i] = dataset.filter;
                }
                else
                {
                    Logger.LogError("dataset is null\n");
                }
            }

            List<string> datasetNames = new List<string>();
            foreach (Turnover_Dataset_VO dataset in tmpTurnoverDatas)
            {
                datasetNames.Add(dataset.name);
                // Dictionary.Add throws ArgumentException if two datasets share a name.
                dataSet.Add(dataset.name, dataset.id);
            }

            FillDD(datasetNames, dataFieldDD);
        }
        else
        {
            Logger.LogWarning("No turnover datasets found\n");

            noSalesDataLabelGO.SetActive(true);
        }

    }

    /// <summary>
    /// Creates a copy of the template under the granularity's list, subscribes to its delete event,
    /// and counts only Store items toward storeCount.
    /// </summary>
    public ItemController AddToScrollbar(string name, Granularity granularity, Transform parent)
    {
        ItemController item = GameObject.Instantiate(template, parent);
        item.Init(name, granularity);
        item.OnDelete += OnDelete;

        if (granularity == Granularity.Store)
        {
            storeCount++;
            storeCountLabel.text = storeCount.ToString();
        }

        return item;
    }

    /// <summary>
    /// Undoes a pick when a listed item is deleted. A zero count for the item's granularity marks
    /// it unset again and hides the dates until a value is picked. The value returns to its
    /// dropdown and leaves the payload lists and the filter.
    /// </summary>
    private void OnDelete(ItemController item)
    {
        if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0) { numberOfUnsetSegmentationValue++; UndisplayDates(); }

        switch (item.granularity)
        {
            case Granularity.Store:
                // The option is appended at the end, not back at its former position.
                storeFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                storeCount--;
                storeCountLabel.text = storeCount.ToString();

                string valueToRemove = null;
                if (currentStoreSegmentationType == "pos_name")
                {
                    valueToRemove = item.name.text;

                    turnoverDatas.segmentationValues.pos_name.Remove(valueToRemove);
                    turnoverDatas.segmentationValuesLabels.pos_name.Remove(valueToRemove);
                }
                else if (currentStoreSegmentationType == "pos_code")
                {
                    // Store items show labels, so for pos_code the label is translated back to the
                    // code that was stored.
                    valueToRemove = _posCodesByDisplayName[item.name.text];

                    turnoverDatas.segmentationValues.pos_code.Remove(valueToRemove);
                    turnoverDatas.segmentationValuesLabels.pos_code.Remove(valueToRemove);
                }
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, currentStoreSegmentationType, valueToRemove);

                // With no store value left and exactly two options (the placeholder plus one
                // value), that single value is picked again at once, as in
                // OnSegmentationValuesAvailable.
                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && storeFieldDD.options.Count == 2) { storeFieldDD.onValueChanged.Invoke(1); }

                break;
            case Granularity.Market:
                marketFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                turnoverDatas.segmentationValues.market.Remove(item.name.text);
                turnoverDatas.segmentationValuesLabels.market.Remove(item.name.text);
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "market", item.name.text);

                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && marketFieldDD.options.Count == 2) { marketFieldDD.onValueChanged.Invoke(1); }

                break;
            case Granularity.Country:
                countryFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                turnoverDatas.segmentationValues.country.Remove(item.name.text);
                turnoverDatas.segmentationValuesLabels.country.Remove(item.name.text);
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "country", item.name.text);

                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && countryFieldDD.options.Count == 2) { countryFieldDD.onValueChanged.Invoke(1); }

                break;
            case Granularity.Distributor:
                distributorFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                turnoverDatas.segmentationValues.distributor.Remove(item.name.text);
                turnoverDatas.segmentationValuesLabels.distributor.Remove(item.name.text);
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "distributor", item.name.text);

                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && distributorFieldDD.options.Count == 2) { distributorFieldDD.onValueChanged.Invoke(1); }

                break;
            case Granularity.Zone:
                zoneFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                turnoverDatas.segmentationValues.zone.Remove(item.name.text);
                turnoverDatas.segmentationValuesLabels.zone.Remove(item.name.text);
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "zone", item.name.text);

                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && zoneFieldDD.options.Count == 2) { zoneFieldDD.onValueChanged.Invoke(1); }

                break;
            case Granularity.TimeFrame:
                timeframeFieldDD.options.Add(new Dropdown.OptionData() { text = item.name.text });

                turnoverDatas.segmentationValues.timeframe.Remove(item.name.text);
                turnoverDatas.segmentationValuesLabels.timeframe.Remove(item.name.text);
                currentDataFilterXmlDocument = ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "timeframe", item.name.text);

                if (ItemController.NumberOfItemPerGranularity[item.granularity] == 0 && timeframeFieldDD.options.Count == 2) { timeframeFieldDD.onValueChanged.Invoke(1); }

                break;
            default:
                break;
        }
        // Drops the item from the list CleanScrollbars walks.
        scrollBarItemList.Remove(item);
    }

    private void SetDefaultValues()
    {
        marketFieldDD.value = 0;

    }

    private void AddListeners()
    {
        storeFieldDD.onValueChanged.AddListener(StoreDropDownListener);
        dataFieldDD.onValueChanged.AddListener(DataDropDownListener);
        marketFieldDD.onValueChanged.AddListener(MarketDropDownListener);
        countryFieldDD.onValueChanged.AddListener(CountryDropDownListener);
        distributorFieldDD.onValueChanged.AddListener(DistributorDropDownListener);
        zoneFieldDD.onValueChanged.AddListener(ZoneDropDownListener);
        timeframeFieldDD.onValueChanged.AddListener(TimeFrameDropDownListener);

        fromYearDD.onValueChanged.AddListener(FromYearDropDownListener);
        fromDayMonthDD.onValueChanged.AddListener(FromDayMonthDropDownListener);
        toYearDD.onValueChanged.AddListener(ToYearDropDownListener);
        toDayMonthDD.onValueChanged.AddListener(ToDayMonthDropDownListener);

        // The payload classes are [Serializable] with public fields and lists, which is what
        // JsonUtility can write. The panel is destroyed after the data is handed over.
        generate.onClick.AddListener(() =>
        {
            turnoverDatas.pointOfSaleCount = storeCount;
            string jsonTurnoverData = JsonUtility.ToJson(turnoverDatas);

            LORREDOR.Displayer.Turnover.TurnoverController.GetInstance().FetchData(jsonTurnoverData);

            GameObject.Destroy(this.gameObject);
        });

        closeButton.onClick.AddListener(() =>
        {
            GameObject.Destroy(this.gameObject);
        });
    }


    /// <summary>
    /// Sets up collections and initial UI state and starts the dataset request. Listeners are
    /// attached later, in Start.
    /// </summary>
    void Awake()
    {
        dataValuesSelected = false;
        storeFieldDD.interactable = false;
        generate.gameObject.SetActive(false);

        dataSet = new Dictionary<string, string>();

        monthDayPerStartYear = new Dictionary<string,List<string>>();
        monthDayPerEndYear = new Dictionary<string,List<string>>();

        ServicesManager.GetInstance().GetTurnoverDatasetsMarketIdFiltered(OnTurnoverDatasetsAvailable);
        turnoverDatas = new TurnoverDatasJson();

        segmentationValueRequests = new Queue<SegmentationValue>();
        scrollBarItemList = new List<ItemController>();
        storeCountLabel.text = storeCount.ToString();
    }
    
    void Start()
    {
        AddListeners();
    }

    /// <summary>
    /// Each frame, fetches the periods when the date block is hidden and no granularity is unset,
    /// and sends the next queued segmentation request when none is in flight.
    /// </summary>
    void Update()
    {
        // GetFromToValues activates dateGO, so this runs once until UndisplayDates hides it again.
        if (!dateGO.activeSelf && currentDataFilterXmlDocument != null && numberOfUnsetSegmentationValue == 0)
        {
            GetFromToValues();
        }

        if (currentDataFilterXmlDocument != null && segmentationValueRequests != null && segmentationValueRequests.Count > 0)
        {
            if (!isRequestingSegmentationValue)
            {
                isRequestingSegmentationValue = true;

                // Peek, not Dequeue: the request stays at the head until
                // OnSegmentationValuesAvailable removes it.
                SegmentationValue request = segmentationValueRequests.Peek();

                ServicesManager.GetInstance().GetSegmentationValuesTurnoverImport(currentDataFilterXmlDocument, request.name, dic =>
                {
                    // The reference check drops a response whose request is no longer at the head,
                    // for example after a new dataset cleared the queue.
                    if (segmentationValueRequests.Count > 0 && segmentationValueRequests.Peek() == request) { request.onReceived(dic); }
                });
            }
        }

    }

    /// <summary>
    /// A queued request pairing a granularity name with the handler for its value list.
    /// </summary>
    private class SegmentationValue
    {
        public string name;
        public Action<SerializableDictionary<string, string>> onReceived;

        public SegmentationValue(string name, Action<SerializableDictionary<string, string>> onReceived)
        {
            this.name = name;
            this.onReceived = onReceived;
        }

    }

    /// <summary>
    /// Removes the listeners from the segmentation, data and year dropdowns and from both buttons.
    /// </summary>
    void Destroy()
    {
        marketFieldDD.onValueChanged.RemoveAllListeners();
        dataFieldDD.onValueChanged.RemoveAllListeners();
        storeFieldDD.onValueChanged.RemoveAllListeners();
        countryFieldDD.onValueChanged.RemoveAllListeners();
        distributorFieldDD.onValueChanged.RemoveAllListeners();
        zoneFieldDD.onValueChanged.RemoveAllListeners();
        timeframeFieldDD.onValueChanged.RemoveAllListeners();
        fromYearDD.onValueChanged.RemoveAllListeners();
        toYearDD.onValueChanged.RemoveAllListeners();
        generate.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
    }
}
