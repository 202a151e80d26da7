/*
 * Builds an Excel export request for a turnover report from a chain of Unity dropdowns, and sends
 * it when Generate is clicked. The user picks a dataset. Each granularity of that dataset becomes
 * a segmentation request, sent one at a time from Update, and each answer fills its dropdown and
 * narrows a shared XML data filter. Once a single value is chosen at some level, the filtered
 * periods are fetched to fill the start and end date dropdowns, which write dateStart and dateEnd
 * into the same filter. Awake starts the market and dataset requests, and Start adds the listeners
 * and sets defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Keeps two export model items: item 1 carries the element id and item 2 carries the display,
/// grouping and filter options. Generate posts both as one ExcelExportModelV4.
/// </summary>
public class ExcelExportModelBuilder : MonoBehaviour
{
    /// <summary>
    /// Holds the session element id, set in SetDefaultValues under key "0".
    /// </summary>
    private ExportModelV4.guidelineIdItem excelExportModelItem1;
    /// <summary>
    /// Every dropdown listener writes its choice here as lowercase "true"/"false" strings or as
    /// ids.
    /// </summary>
    private ExcelExportModelV4.exportExcelItem excelExportModelItem2;

    private string resultXML;
    /// <summary>
    /// Market ids in the same order as marketFieldDD's options after its leading "All" entry, so
    /// option i maps to currentMarketIds[i - 1].
    /// </summary>
    private List<string> currentMarketIds;

    /// <summary>
    /// Filters of the loaded datasets, indexed the same way as dataFieldDD's options once its first
    /// option has been removed.
    /// </summary>
    private Turnover_Data_Filter_VO[] turnoverDataFilters;
    /// <summary>
    /// False until the first dataset pick, which removes the dropdown's leading option and shifts
    /// all indexes down by one.
    /// </summary>
    private bool dataValuesSelected;
    private bool distributorValuesSelected;
    private bool storeValueSelected;
    /// <summary>
    /// Data filter XML that every segmentation and date listener edits in place and that Update
    /// sends with each segmentation request.
    /// </summary>
    private XmlDocument currentDataFilterXmlDocument;
    private string currentMarketSegmentationValue;
    private string currentStoreSegmentationValue;
    private string currentDistributorSegmentationValue;
    private string currentCountrySegmentationValue;
    private string currentZoneSegmentationValue;
    private string currentTimeframeSegmentationValue;
    /// <summary>
    /// "pos_name" or "pos_code", whichever store granularity answered last; it decides how
    /// StoreDropDownListener turns an option back into a filter value.
    /// </summary>
    private string currentStoreSegmentationType;

    public Dropdown nameFieldDD;
    public Dropdown groupByFieldDD;
    public Dropdown marketFieldDD;
    public Dropdown dataFieldDD;
    public Dropdown market2FieldDD;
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
    /// Localized dates grouped by year string, for the start side; rebuilt by SetDates for every
    /// new set of periods.
    /// </summary>
    private readonly Dictionary<string, List<string>> monthDayPerStartYear =
        new Dictionary<string, List<string>>();

    private readonly Dictionary<string, List<string>> monthDayPerEndYear =
        new Dictionary<string, List<string>>();

    /// <summary>
    /// Maps a (year, localized date) pair back to the Unix timestamp that produced it, so a date
    /// picked in a dropdown can be written into the filter.
    /// </summary>
    private Dictionary<CustomDate, double> unixTimestampDictionary;
    /// <summary>
    /// Maps store option text such as "Shop ( 123 )" back to its code "123" for the pos_code
    /// granularity.
    /// </summary>
    private readonly Dictionary<string, string> _posCodesByDisplayName = new Dictionary<string, string>();

    /// <summary>
    /// Pending segmentation lookups. Update peeks the head and sends it, and
    /// OnSegmentationValuesAvailable dequeues it when the answer comes back.
    /// </summary>
    private Queue<SegmentationValue> segmentationValueRequests;
    /// <summary>
    /// Allows only one segmentation request in flight at a time; set in Update and cleared when the
    /// answer is handled.
    /// </summary>
    private bool isRequestingSegmentationValue;
    /// <summary>
    /// Raised on each dataset change. Answers to requests sent under an older generation are
    /// dropped in Update's callback, so stale values cannot land in the new dropdowns.
    /// </summary>
    private int segmentationRequestGeneration;

    public GameObject dataGO;
    public GameObject market2GO;
    public GameObject storeGO;
    public GameObject countryGO;
    public GameObject distributorGO;
    public GameObject zoneGO;
    public GameObject timeframeGO;
    public GameObject dateGO;
    public GameObject storeCountGO;
    public Button generate;
    public Button closeButton;

    public Toggle toggle;
    public InputField storeCountInputField;

    private ExportHandlerFactory _exportHandlerFactory;
    private ISessionInfo _sessionInfo;

    /// <summary>
    /// Zenject injection point, which stores the export factory and session info used by
    /// SetDefaultValues and SendExportExcel.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(
        ExportHandlerFactory exportHandlerFactory,
        ISessionInfo sessionInfo)
    {
        _exportHandlerFactory = exportHandlerFactory;
        _sessionInfo = sessionInfo;
    }

    /// <summary>
    /// Sets exactly one of showName and showName2 to "true". Index 1 (EnglishName), for example,
    /// gives showName "false" and showName2 "true".
    /// </summary>
    private void NameDropDownListener(int index)
    {
        excelExportModelItem2.showName.Val = (index == (int) NAME_DD.Name).ToString().ToLower();
        excelExportModelItem2.showName2.Val = (index == (int) NAME_DD.EnglishName).ToString().ToLower();
    }

    /// <summary>
    /// Sets exactly one of the four group-by flags to "true", by GROUP_DD position. Index 3 selects
    /// zone, and that option exists only when OnEnable added it.
    /// </summary>
    private void GroupByDropDownListener(int index)
    {
        excelExportModelItem2.groupByItemType.Val = (index == (int) GROUP_DD.Type).ToString().ToLower();
        excelExportModelItem2.groupByCategory.Val = (index == (int) GROUP_DD.Category).ToString().ToLower();
        excelExportModelItem2.groupByContainer.Val = (index == (int) GROUP_DD.Container).ToString().ToLower();
        excelExportModelItem2.groupByZone.Val = (index == (int) GROUP_DD.Zone).ToString().ToLower();
    }

    /// <summary>
    /// Index 0 is the "All" entry added by FillDD and stores "0". Any other index is shifted by one
    /// into currentMarketIds.
    /// </summary>
    private void MarketDropDownListener(int index)
    {
        if (index != 0)
            excelExportModelItem2.marketId.Val = currentMarketIds[index - 1];
        else
            excelExportModelItem2.marketId.Val = "0";
    }

    /// <summary>
    /// On the first pick the leading placeholder option is removed and the value is set to index -
    /// 1, so that the same dataset stays selected. That assignment raises onValueChanged again, and
    /// the else branch then runs with an index that lines up with turnoverDataFilters.
    /// </summary>
    private void DataDropDownListener(int index)
    {
        if (!dataValuesSelected)
        {
            dataValuesSelected = true;
            dataFieldDD.options.RemoveAt(0);
            dataFieldDD.value = index - 1;
        }
        else
        {
            // Starts from a fresh filter with an empty segmentation map, so values chosen for a
            // previous dataset do not carry over.
            var dataFilter = turnoverDataFilters[index];
            dataFilter.segmentation = new SerializableDictionary<string, SerializableDictionary<int, string>>();
            currentDataFilterXmlDocument = ServicesManager.GetDataFilterXmlDocument(dataFilter);
            storeCountGO.SetActive(true);
            UndisplayAllGO();
            // Drops queued lookups and bumps the generation, so answers still in flight for the
            // old dataset are ignored, and the next Update may send at once.
            segmentationValueRequests.Clear();
            segmentationRequestGeneration++;
            isRequestingSegmentationValue = false;
            UndisplayDates();
            // When the dataset has granularities, each known one gets an empty, locked dropdown
            // and a queued lookup. Unknown granularity names are skipped.
            if (turnoverDataFilters != null && turnoverDataFilters[index].granularity != null &&
                turnoverDataFilters[index].granularity.Count > 0)
                foreach (var granularity in turnoverDataFilters[index].granularity.Values)
                    switch (granularity)
                    {
                        case "market":
                            ResetDropdown(market2FieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            market2FieldDD.interactable = false;
                            market2GO.SetActive(true);
                            break;
                        // pos_name and pos_code share storeFieldDD; OnSegmentationValuesAvailable
                        // records which of them filled it.
                        case "pos_name":
                            ResetDropdown(storeFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            storeFieldDD.interactable = false;
                            storeGO.SetActive(true);
                            break;
                        case "pos_code":
                            ResetDropdown(storeFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            storeFieldDD.interactable = false;
                            storeGO.SetActive(true);
                            break;
                        case "country":
                            ResetDropdown(countryFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            countryFieldDD.interactable = false;
                            countryGO.SetActive(true);
                            break;
                        case "distributor":
                            ResetDropdown(distributorFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            distributorFieldDD.interactable = false;
                            distributorGO.SetActive(true);

                            break;
                        case "zone":
                            ResetDropdown(zoneFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            zoneFieldDD.interactable = false;
                            zoneGO.SetActive(true);
                            break;
                        case "timeframe":
                            ResetDropdown(timeframeFieldDD, true);
                            segmentationValueRequests.Enqueue(new SegmentationValue(granularity,
                                OnSegmentationValuesAvailable));
                            timeframeFieldDD.interactable = false;
                            timeframeGO.SetActive(true);
                            break;
                        default:
                            continue;
                    }
            else if (turnoverDataFilters != null &&
                     !string.IsNullOrEmpty(turnoverDataFilters[index].dateStart) &&
                     !string.IsNullOrEmpty(turnoverDataFilters[index].dateEnd))
            {
                fromYearDD.interactable = false;
                toYearDD.interactable = false;
                fromDayMonthDD.interactable = false;
                toDayMonthDD.interactable = false;
                dateGO.SetActive(true);
                fromDayMonthDD.ClearOptions();
                fromYearDD.ClearOptions();
                toDayMonthDD.ClearOptions();
                toYearDD.ClearOptions();
                SetAvailableDates(new[] { turnoverDataFilters[index].DateStart },
                    new[] { turnoverDataFilters[index].DateEnd });
            }
            else
            {
                GetFromToValues();
            }
        }
    }

    /// <summary>
    /// Writes every value of a segmentation into the filter, which is how "All" is stored. The
    /// leading "All" option text is removed first, so it never reaches the filter as a value.
    /// </summary>
    private void AddAllSegmentationValuesToFilter(string segmentationName, List<string> stringValues,
        bool skipFirstValueIfItsAll = true)
    {
        if (skipFirstValueIfItsAll && stringValues[0].Equals("All")) 
            stringValues.RemoveAt(0);
        
        currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(currentDataFilterXmlDocument,
            stringValues, segmentationName);
    }

    /// <summary>
    /// Each segmentation listener first clears its own values from the filter and then writes the
    /// new choice. "All" writes all values and hides the dates. A single value writes just that
    /// value and asks for the periods it allows.
    /// </summary>
    private void Market2DropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "market");
        if (index == 0)
        {
            AddAllSegmentationValuesToFilter("market",
                market2FieldDD.options.Select(t => t.text).ToList());
            UndisplayDates();
        }
        else
        {
            currentMarketSegmentationValue = market2FieldDD.options[index].text;
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentMarketSegmentationValue}, "market");
            GetFromToValues();
        }
    }

    /// <summary>
    /// Same pattern as the other segmentation listeners. For pos_code the option text is a display
    /// label, so the code comes from _posCodesByDisplayName; choosing "All" there writes all the
    /// codes.
    /// </summary>
    private void StoreDropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, currentStoreSegmentationType);
        if (index == 0)
        {
            if (currentStoreSegmentationType == "pos_name")
                AddAllSegmentationValuesToFilter(currentStoreSegmentationType, storeFieldDD.options.Select(t => t.text).ToList());
            else if (currentStoreSegmentationType == "pos_code")
                AddAllSegmentationValuesToFilter(currentStoreSegmentationType, _posCodesByDisplayName.Values.ToList());
            UndisplayDates();
        }
        else
        {
            // "Shop A ( 123 )" under pos_code, for example, resolves to "123", while under
            // pos_name the option text itself is written.
            var tempStoreName = storeFieldDD.options[index].text;
            if (currentStoreSegmentationType == "pos_name")
                currentStoreSegmentationValue = tempStoreName;
            else
                if (currentStoreSegmentationType == "pos_code")
                    currentStoreSegmentationValue = _posCodesByDisplayName[tempStoreName];
            
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentStoreSegmentationValue}, currentStoreSegmentationType);
            GetFromToValues();
        }
    }

    private void CountryDropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "country");
        if (index == 0)
        {
            AddAllSegmentationValuesToFilter("country",
                countryFieldDD.options.Select(t => t.text).ToList());
            UndisplayDates();
        }
        else
        {
            currentCountrySegmentationValue = countryFieldDD.options[index].text;
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentCountrySegmentationValue}, "country");
            GetFromToValues();
        }
    }

    private void DistributorDropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "distributor");
        if (index == 0)
        {
            AddAllSegmentationValuesToFilter("distributor",
                distributorFieldDD.options.Select(t => t.text).ToList());
            UndisplayDates();
        }
        else
        {
            currentDistributorSegmentationValue = distributorFieldDD.options[index].text;
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentDistributorSegmentationValue}, "distributor");
            GetFromToValues();
        }
    }

    private void ZoneDropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "zone");
        if (index == 0)
        {
            AddAllSegmentationValuesToFilter("zone",
                zoneFieldDD.options.Select(t => t.text).ToList());
            UndisplayDates();
        }
        else
        {
            currentZoneSegmentationValue = zoneFieldDD.options[index].text;
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentZoneSegmentationValue}, "zone");
            GetFromToValues();
        }
    }

    private void TimeFrameDropDownListener(int index)
    {
        ServicesManager.RemoveSegmentationValuesFromDataFilter(currentDataFilterXmlDocument, "timeframe");
        if (index == 0)
        {
            AddAllSegmentationValuesToFilter("timeframe",
                timeframeFieldDD.options.Select(t => t.text).ToList());
            UndisplayDates();
        }
        else
        {
            currentTimeframeSegmentationValue = timeframeFieldDD.options[index].text;
            currentDataFilterXmlDocument = ServicesManager.AddSegmentationValuesToDataFilter(
                currentDataFilterXmlDocument,
                new List<string> {currentTimeframeSegmentationValue}, "timeframe");
            GetFromToValues();
        }
    }

    /// <summary>
    /// Stores the point-of-sale count as typed; no parsing or range check is done here.
    /// </summary>
    private void StoreCountInputFieldListener(string storeCount)
    {
        excelExportModelItem2.pointOfSaleCount.Val = storeCount;
    }

    /// <summary>
    /// Refills the day-month dropdown with that year's dates and writes the first one as dateStart.
    /// The dropdown value is not set here, so the first entry is the one already shown.
    /// </summary>
    private void FromYearDropDownListener(int index)
    {
        fromDayMonthDD.ClearOptions();
        if (monthDayPerStartYear != null && !string.IsNullOrEmpty(fromYearDD.options[index].text) &&
            monthDayPerStartYear.ContainsKey(fromYearDD.options[index].text))
        {
            var dayMonths = monthDayPerStartYear[fromYearDD.options[index].text];
            FillDD(dayMonths, fromDayMonthDD);
            if (unixTimestampDictionary.TryGetValue(
                new CustomDate(fromYearDD.options[index].text,
                    fromDayMonthDD.options[0].text), out var timestamp))
                AddDateToCurrentDataFilter(timestamp, "dateStart");
        }
    }

    /// <summary>
    /// Looks up the timestamp by the selected year and the picked date and rewrites dateStart; if
    /// the pair is not found, the filter is left unchanged.
    /// </summary>
    private void FromDayMonthDropDownListener(int index)
    {
        if (unixTimestampDictionary.TryGetValue(
            new CustomDate(fromYearDD.options[fromYearDD.value].text,
                fromDayMonthDD.options[index].text), out var timestamp)) AddDateToCurrentDataFilter(timestamp, "dateStart");
    }

    /// <summary>
    /// Mirror of FromYearDropDownListener for the end side, writing dateEnd.
    /// </summary>
    private void ToYearDropDownListener(int index)
    {
        toDayMonthDD.ClearOptions();
        if (monthDayPerEndYear != null && !string.IsNullOrEmpty(toYearDD.options[index].text) &&
            monthDayPerEndYear.ContainsKey(toYearDD.options[index].text))
        {
            var dayMonths = monthDayPerEndYear[toYearDD.options[index].text];
            FillDD(dayMonths, toDayMonthDD);
            if (unixTimestampDictionary.TryGetValue(
                new CustomDate(toYearDD.options[index].text,
                    toDayMonthDD.options[0].text), out var timestamp))
                AddDateToCurrentDataFilter(timestamp, "dateEnd");
        }
    }

    private void ToDayMonthDropDownListener(int index)
    {
        if (unixTimestampDictionary.TryGetValue(
            new CustomDate(toYearDD.options[toYearDD.value].text,
                toDayMonthDD.options[index].text), out var timestamp)) AddDateToCurrentDataFilter(timestamp, "dateEnd");
    }

    /// <summary>
    /// Replaces any existing element of that name under the filter root with a new one,
    /// &lt;dateStart type="int"&gt;timestamp&lt;/dateStart&gt;, so repeated picks never stack up.
    /// </summary>
    private void AddDateToCurrentDataFilter(double date, string elementName)
    {
        var root = currentDataFilterXmlDocument.DocumentElement;

        var oldNode = root.SelectSingleNode(elementName);
        if (oldNode != null) oldNode.ParentNode.RemoveChild(oldNode);

        var node = currentDataFilterXmlDocument.CreateElement(elementName);
        var type = currentDataFilterXmlDocument.CreateAttribute("type");
        type.Value = "int";
        node.Attributes.Append(type);
        node.InnerText = date.ToString();
        root.AppendChild(node);
    }

    private void RemoveDateFromCurrentDataFilter(string elementName)
    {
        var root = currentDataFilterXmlDocument.DocumentElement;
        var node = root.SelectSingleNode(elementName);
        if (node != null) node.ParentNode.RemoveChild(node);
    }

    /// <summary>
    /// Handles the answer to the head of the queue, so answers must arrive in the order the
    /// requests were sent. Update sends only one at a time, which keeps that order.
    /// </summary>
    private void OnSegmentationValuesAvailable(SerializableDictionary<string, string> dic)
    {
        var completedSegmentationRequest = segmentationValueRequests.Dequeue();

        if (dic != null && dic.Values != null)
        {
            // For most granularities the dictionary values become option texts, and the keys are
            // not used.
            var stringValues = new List<string>(dic.Values);

            Dropdown destinationDropdown = null;
            switch (completedSegmentationRequest.name)
            {
                case "market":
                    destinationDropdown = market2FieldDD;
                    break;
                case "pos_name":
                {
                    destinationDropdown = storeFieldDD;
                    currentStoreSegmentationType = completedSegmentationRequest.name;
                    // Counts the stores only, before FillDD adds "All", so two stores give a count
                    // of "2".
                    storeCountInputField.text = stringValues.Count.ToString();
                    StoreCountInputFieldListener(storeCountInputField.text);
                    break;
                }
                case "pos_code":
                {
                    destinationDropdown = storeFieldDD;
                    currentStoreSegmentationType = completedSegmentationRequest.name;
                    stringValues = new List<string>();
                    _posCodesByDisplayName.Clear();
                    foreach (var kvp in dic)
                    {
                        // Label format is value, then the key in parentheses: a value "Shop A"
                        // with key "123" gives "Shop A ( 123 )".
                        var displayValue = kvp.Value + " ( " + kvp.Key + " )";
                        stringValues.Add(displayValue);
                        _posCodesByDisplayName[displayValue] = kvp.Key;
                    }
                    storeCountInputField.text = stringValues.Count.ToString();
                    StoreCountInputFieldListener(storeCountInputField.text);
                    break;
                }
                case "distributor":
                    destinationDropdown = distributorFieldDD;
                    break;
                case "country":
                    destinationDropdown = countryFieldDD;
                    break;
                case "zone":
                    destinationDropdown = zoneFieldDD;
                    break;
                case "timeframe":
                    destinationDropdown = timeframeFieldDD;
                    break;
                default:
                    break;
            }

            FillDD(stringValues, destinationDropdown, true);
            destinationDropdown.interactable = true;
            // With several values "All" (index 0) is chosen. With exactly one, index 1 selects
            // that single value, which leads directly to the date lookup.
            if (stringValues.Count > 1)
                destinationDropdown.value = 0;
            else
                destinationDropdown.value = 1;
            // Raises the listener by hand so the filter is updated before Update sends the next
            // queued request, which is therefore filtered by this choice.
            destinationDropdown.onValueChanged.Invoke(destinationDropdown.value);
            isRequestingSegmentationValue = false;
        }
        else
        {
            // The flag is still cleared, but the request has been dequeued, so lookups behind it
            // in the queue go on.
            Logger.LogWarning("No data available for the " + completedSegmentationRequest.name + "granularity");
            isRequestingSegmentationValue = false;
        }
    }

    /// <summary>
    /// Hides the date pickers and strips both date elements from the filter, so no stale range is
    /// exported with an "All" segmentation.
    /// </summary>
    private void UndisplayDates()
    {
        dateGO.SetActive(false);
        RemoveDateFromCurrentDataFilter("dateStart");
        RemoveDateFromCurrentDataFilter("dateEnd");
    }

    private void UndisplayAllGO()
    {
        market2GO.SetActive(false);
        storeGO.SetActive(false);
        countryGO.SetActive(false);
        distributorGO.SetActive(false);
        zoneGO.SetActive(false);
        timeframeGO.SetActive(false);
    }

    /// <summary>
    /// The date dropdowns stay locked until the periods come back; FillDD in SetDates unlocks the
    /// year dropdowns.
    /// </summary>
    private void GetFromToValues()
    {
        ServicesManager.GetInstance().GetTurnoverFilteredPeriods(currentDataFilterXmlDocument,
            OnFilteredPeriodsAvailable);
        fromYearDD.interactable = false;
        toYearDD.interactable = false;
        fromDayMonthDD.interactable = false;
        toDayMonthDD.interactable = false;
        dateGO.SetActive(true);
    }

    /// <summary>
    /// Leaves a blank first option so a dropdown shows nothing while its values are loading.
    /// </summary>
    private void ResetDropdown(Dropdown dropdown, bool addEmptyOption = false)
    {
        dropdown.ClearOptions();
        if (addEmptyOption) dropdown.options.Add(new Dropdown.OptionData {text = ""});
    }

    /// <summary>
    /// With addOptionAll the existing options are replaced by "All" followed by the names. Without
    /// it the names are appended to whatever options are already there.
    /// </summary>
    private void FillDD(List<string> marketNames, Dropdown dropdown, bool addOptionAll = false)
    {
        if (addOptionAll)
        {
            dropdown.options.Clear();
            dropdown.options.Add(new Dropdown.OptionData {text = "All"});
        }

        foreach (var marketName in marketNames) 
            dropdown.options.Add(new Dropdown.OptionData {text = marketName});
        
        dropdown.RefreshShownValue();
        dropdown.interactable = true;
    }

    /// <summary>
    /// Fills storeFieldDD with "All" followed by the values, and with a single value raises the
    /// listener for index 0.
    /// </summary>
    private void OnStoreSegmentationValuesAvailable(SerializableDictionary<string, string> values)
    {
        var valuesList = new List<string>(values.Values);
        FillDD(valuesList, storeFieldDD, true);
        storeFieldDD.interactable = true;
        if (valuesList.Count == 1) storeFieldDD.onValueChanged.Invoke(0);
    }

    /// <summary>
    /// Each period holds its start at key 0 and its end at key 1, and these are split into two
    /// parallel arrays. Empty or null results leave all four date dropdowns empty.
    /// </summary>
    private void OnFilteredPeriodsAvailable(SerializableDictionary<int, SerializableDictionary<int, double>> periods)
    {
        fromDayMonthDD.ClearOptions();
        fromYearDD.ClearOptions();
        toDayMonthDD.ClearOptions();
        toYearDD.ClearOptions();
        if (periods != null && periods.Count > 0)
        {
            var startDates = new double[periods.Count];
            var endDates = new double[periods.Count];
            var index = 0;
            foreach (var period in periods)
            {
                startDates[index] = period.Value[0];
                endDates[index] = period.Value[1];
                index++;
            }

            SetAvailableDates(startDates, endDates);
        }
        else
        {
            Logger.Log("No periods available with the current filter\n");
        }
    }

    /// <summary>
    /// One fresh timestamp map is shared by both sides, so dates from either dropdown can be
    /// resolved.
    /// </summary>
    private void SetAvailableDates(double[] startDates, double[] endDates)
    {
        unixTimestampDictionary = new Dictionary<CustomDate, double>();
        SetDates(startDates, monthDayPerStartYear, fromYearDD);
        SetDates(endDates, monthDayPerEndYear, toYearDD);
    }

    /// <summary>
    /// Sorts the timestamps in ascending order, localizes each one and groups it under the third
    /// '/' part, the year. A date such as 15/03/2021 therefore goes under "2021". The years come
    /// out in ascending order, and each year keeps its dates in ascending order.
    /// </summary>
    public void SetDates(double[] timestamps, Dictionary<string, List<string>> dayMonthPerYear, Dropdown yearDD)
    {
        if (timestamps != null && timestamps.Length > 0)
        {
            var dateList = new List<double>(timestamps);
            dateList.Sort((timestamp1, timestamp2) => timestamp1 > timestamp2 ? 1 : timestamp1 < timestamp2 ? -1 : 0);
            dayMonthPerYear.Clear();
            var yearList = new List<string>();
            if (unixTimestampDictionary == null)
                unixTimestampDictionary = new Dictionary<CustomDate, double>();

            for (var i = 0; i < dateList.Count; ++i)
            {
                var timestamp = dateList[i];
                var localizedDate = Localizer.GetInstance().UnixTimeStampToLocalizedDate(timestamp);
                var splitDate = localizedDate.Split('/');
                var year = splitDate[2];
                if (!yearList.Contains(year)) yearList.Add(year);

                if (!dayMonthPerYear.ContainsKey(year))
                {
                    var dayMonths = new List<string>();
                    dayMonths.Add(localizedDate);
                    dayMonthPerYear.Add(year, dayMonths);
                }
                else
                {
                    dayMonthPerYear[year].Add(localizedDate);
                }

                // If the same date occurs on both sides, the later call (end dates) overwrites the
                // timestamp.
                var customDate = new CustomDate(year, localizedDate);
                if (unixTimestampDictionary.ContainsKey(customDate))
                    unixTimestampDictionary[customDate] = timestamp;
                else
                    unixTimestampDictionary.Add(customDate, timestamp);
            }

            // Selecting year 0 and raising the listener fills the day-month dropdown and writes
            // the earliest date into the filter.
            FillDD(yearList, yearDD);

            yearDD.value = 0;
            yearDD.onValueChanged.Invoke(0);
        }
        else
        {
            Logger.LogError("No dates received");
        }
    }

    /// <summary>
    /// Unity's overloaded null check returns early if the component was destroyed before the answer
    /// arrived.
    /// </summary>
    private void OnMarketIdAvailable(VO_Market[] allMarkets)
    {
        if (this == null)
        {
            return;
        }

        var marketNames = new List<string>();
        var documentMarketIds = new List<string>(SceneManager.GetInstance().DocumentMarketIdList);
        currentMarketIds = new List<string>();

        // Keeps only markets listed for the document, in server order, and stops once all of them
        // have been found.
        foreach (var market in allMarkets)
        {
            if (documentMarketIds.Contains(market.id))
            {
                marketNames.Add(market.name);
                currentMarketIds.Add(market.id);
            }
            if (marketNames.Count == documentMarketIds.Count) break;
        }

        FillDD(marketNames, marketFieldDD, true);
        marketFieldDD.interactable = true;
    }

    /// <summary>
    /// Shares an index with dataFieldDD. A non-dataset element leaves a null slot, and the datasets
    /// are appended after the placeholder option that DataDropDownListener later removes.
    /// </summary>
    private void OnTurnoverDatasetsAvailable(List<IElement> elements, List<string> unavailableElementIds)
    {
        if (this == null) return;
        if (elements != null && elements.Count > 0)
        {
            dataGO.SetActive(true);

            var datasets = new Turnover_Dataset_VO[elements.Count];
            turnoverDataFilters = new Turnover_Data_Filter_VO[elements.Count];
            for (var i = 0; i < elements.Count; ++i)
            {
                if (elements[i] is Turnover_Dataset_VO dataset)
                {
                    datasets[i] = dataset;
                    turnoverDataFilters[i] = dataset.filter;
                }
                else
                {
                    Logger.LogError("dataset is null\n");
                }
            }

            var datasetNames = new List<string>();
            foreach (var dataset in datasets) datasetNames.Add(dataset.name);

            FillDD(datasetNames, dataFieldDD);
        }
        else
        {
            Logger.LogWarning("No turnover datasets found\n");
            // With no datasets the placeholder option is removed and the dropdown locked.
            dataFieldDD.options.RemoveAt(0);
            dataFieldDD.interactable = false;
        }
    }

    /// <summary>
    /// Shows a loading notification while the export runs. Destroying the notification cancels the
    /// export, and its OnExportEnd receives the result.
    /// </summary>
    private void SendExportExcel(IExportModel exportModel)
    {
        var excelNotification = NotificationFactory.NotificationController.DisplayNotification(
            new NotificationDataLoading("guideline.3d.notification.generatingExcel"), NotificationSkin.Loading, true);
        var exportHandler = _exportHandlerFactory.Create(_sessionInfo.ElementId, ExportType.EXCEL);

        excelNotification.OnDestroyEvent += exportHandler.CancelExport;
        exportHandler.CreateExport(exportModel, ((NotificationManagerLoading) excelNotification).OnExportEnd);
    }

    /// <summary>
    /// Registers the handlers for every dropdown, both buttons, the toggle and the store count
    /// field.
    /// </summary>
    private void AddListeners()
    {
        nameFieldDD.onValueChanged.AddListener(NameDropDownListener);
        groupByFieldDD.onValueChanged.AddListener(GroupByDropDownListener);
        marketFieldDD.onValueChanged.AddListener(MarketDropDownListener);
        dataFieldDD.onValueChanged.AddListener(DataDropDownListener);
        market2FieldDD.onValueChanged.AddListener(Market2DropDownListener);
        storeFieldDD.onValueChanged.AddListener(StoreDropDownListener);
        countryFieldDD.onValueChanged.AddListener(CountryDropDownListener);
        distributorFieldDD.onValueChanged.AddListener(DistributorDropDownListener);
        zoneFieldDD.onValueChanged.AddListener(ZoneDropDownListener);
        timeframeFieldDD.onValueChanged.AddListener(TimeFrameDropDownListener);
        fromYearDD.onValueChanged.AddListener(FromYearDropDownListener);
        fromDayMonthDD.onValueChanged.AddListener(FromDayMonthDropDownListener);
        toYearDD.onValueChanged.AddListener(ToYearDropDownListener);
        toDayMonthDD.onValueChanged.AddListener(ToDayMonthDropDownListener);

        generate.onClick.AddListener(() =>
        {
            // Zone grouping needs the zone list from TurnoverController in the model, so the
            // turnover is updated and the zones are copied in first.
            if (excelExportModelItem2.groupByZone.Val.ToLower().Contains("true"))
            {
                TurnoverController.GetInstance()?.UpdateTurnover(false);
                AddZonesToExport();
            }

            // The filter is sent as inner XML: the document's first child is skipped and the
            // content of the node after it is used.
            if (currentDataFilterXmlDocument != null)
                excelExportModelItem2.turnoverDataFilter.Val = currentDataFilterXmlDocument.FirstChild.NextSibling
                    .InnerXml;

            var exportExcelModel = new ExcelExportModelV4();
            exportExcelModel.items.Add(excelExportModelItem1);
            exportExcelModel.items.Add(excelExportModelItem2);

            SendExportExcel(exportExcelModel);
        });
        closeButton.onClick.AddListener(() => { Destroy(gameObject); });

        toggle.onValueChanged.AddListener(state =>
        {
            storeCountInputField.gameObject.SetActive(state);
            // Option count minus one leaves out the "All" entry, so three options give a store
            // count of "2".
            storeCountInputField.text = (storeFieldDD?.options.Count - 1).ToString();
            StoreCountInputFieldListener(storeCountInputField.text);
        });
        storeCountInputField.onEndEdit.AddListener(StoreCountInputFieldListener);
    }

    /// <summary>
    /// Rebuilds the model's zone list from the controller, one zone per key, with the key as the
    /// zone name and the value as its item ids.
    /// </summary>
    private void AddZonesToExport()
    {
        var zonePerDestinationId = TurnoverController.GetInstance().GenerateZonesXml();
        excelExportModelItem2.zones.Clear();

        foreach (var zoneElement in zonePerDestinationId)
        {
            var zone = new ExcelExportModelV4.Zone();
            zone.Name = zoneElement.Key;
            zone.ZoneItems.ItemIds = zoneElement.Value;
            excelExportModelItem2.zones.Add(zone);
        }
    }

    /// <summary>
    /// Raises the name and group-by listeners for index 0 so their model flags are set even if the
    /// user never touches them. The remaining fields are fixed export settings.
    /// </summary>
    private void SetDefaultValues()
    {
        nameFieldDD.onValueChanged.Invoke(0);
        groupByFieldDD.onValueChanged.Invoke(0);

        nameFieldDD.value = 0;
        groupByFieldDD.value = 0;
        marketFieldDD.value = 0;

        excelExportModelItem1.type = "int";
        excelExportModelItem1.key = "0";
        excelExportModelItem1.val = _sessionInfo.ElementId;
        excelExportModelItem2.type = "Guideline_Export_Config_Excel3D";
        excelExportModelItem2.key = "1";
        excelExportModelItem2.localeCode.Val = _sessionInfo.UserLanguageString;
        excelExportModelItem2.currencyCode.Val = "EUR";
        excelExportModelItem2.groupById.Val = "true";
        excelExportModelItem2.marketId.Val = "0";
        excelExportModelItem2.showTurnoverValue.Val = "true";
        excelExportModelItem2.showTurnoverPercentage.Val = "true";
        excelExportModelItem2.showType.Val = "true";
        excelExportModelItem2.showPrice.Val = "true";
        excelExportModelItem2.showFacing.Val = "true";
        excelExportModelItem2.showDimensions.Val = "true";
        excelExportModelItem2.groupByCategoryLevel.Val = "0";
    }

    public enum NAME_DD
    {
        Name,
        EnglishName
    }

    public enum GROUP_DD
    {
        Type,
        Category,
        Container,
        Zone
    }

    /// <summary>
    /// Both service calls are asynchronous. The model items are created here, before Start
    /// registers the listeners that write into them.
    /// </summary>
    private void Awake()
    {
        marketFieldDD.interactable = false;
        ServicesManager.GetInstance().GetAllMarketsList(OnMarketIdAvailable);
        ServicesManager.GetInstance().GetTurnoverDatasetsMarketIdFiltered(OnTurnoverDatasetsAvailable);
        segmentationValueRequests = new Queue<SegmentationValue>();
        excelExportModelItem1 = new ExportModelV4.guidelineIdItem();
        excelExportModelItem2 = new ExcelExportModelV4.exportExcelItem();
    }

    private void Start()
    {
        AddListeners();
        SetDefaultValues();
    }

    /// <summary>
    /// Sends the queued lookup at the head of the queue once a filter exists and no other request
    /// is pending. The generation is captured now and compared when the answer arrives.
    /// </summary>
    private void Update()
    {
        if (currentDataFilterXmlDocument != null && segmentationValueRequests != null &&
            segmentationValueRequests.Count > 0 && !isRequestingSegmentationValue)
        {
            isRequestingSegmentationValue = true;
            var segmentationValueRequest = segmentationValueRequests.Peek();
            var generation = segmentationRequestGeneration;
            ServicesManager.GetInstance().GetSegmentationValuesTurnoverImport(currentDataFilterXmlDocument,
                segmentationValueRequest.name, dic =>
                {
                    if (generation == segmentationRequestGeneration)
                        segmentationValueRequest.onReceived(dic);
                });
        }
    }

    /// <summary>
    /// Offers group by zone only while the controller has a valid zone. The option is added at most
    /// once and removed when no zone is valid.
    /// </summary>
    private void OnEnable()
    {
        if (TurnoverController.GetInstance().HasValidZone())
        {
            foreach (var dropdown in groupByFieldDD.options)
                if (dropdown.text == "guideline.export.groupByZone")
                    return;
            groupByFieldDD.options.Add(new Dropdown.OptionData("guideline.export.groupByZone"));
        }
        else
        {
            foreach (var dropdown in groupByFieldDD.options)
                if (dropdown.text == "guideline.export.groupByZone")
                {
                    groupByFieldDD.options.Remove(dropdown);
                    break;
                }
        }
    }

    /// <summary>
    /// Dictionary key for unixTimestampDictionary. Two instances are equal when both year and date
    /// strings match, and the hash is taken from their concatenation.
    /// </summary>
    private class CustomDate
    {
        private string _year;
        private string _dayMonth;

        public CustomDate(string year, string dayMonth)
        {
            _year = year;
            _dayMonth = dayMonth;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CustomDate;
            return _year.Equals(other._year) && _dayMonth.Equals(other._dayMonth);
        }

        public override int GetHashCode()
        {
            return (_year + _dayMonth).GetHashCode();
        }
    }

    /// <summary>
    /// A queued segmentation lookup: the granularity name to request and the handler for its
    /// values.
    /// </summary>
    private class SegmentationValue
    {
        public System.Action<SerializableDictionary<string, string>> onReceived;
        public string name;

        public SegmentationValue(string name, System.Action<SerializableDictionary<string, string>> onReceived)
        {
            this.name = name;
            this.onReceived = onReceived;
        }
    }

    /// <summary>
    /// Removes the listeners from the dropdowns, the toggle, the input field and both buttons.
    /// </summary>
    private void Destroy()
    {
        nameFieldDD.onValueChanged.RemoveAllListeners();
        groupByFieldDD.onValueChanged.RemoveAllListeners();
        marketFieldDD.onValueChanged.RemoveAllListeners();
        dataFieldDD.onValueChanged.RemoveAllListeners();
        market2FieldDD.onValueChanged.RemoveAllListeners();
        storeFieldDD.onValueChanged.RemoveAllListeners();
        countryFieldDD.onValueChanged.RemoveAllListeners();
        distributorFieldDD.onValueChanged.RemoveAllListeners();
        zoneFieldDD.onValueChanged.RemoveAllListeners();
        timeframeFieldDD.onValueChanged.RemoveAllListeners();
        fromYearDD.onValueChanged.RemoveAllListeners();
        toYearDD.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.RemoveAllListeners();
        storeCountInputField.onEndEdit.RemoveAllListeners();
        generate.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
    }
}
