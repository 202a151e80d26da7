/*
 * Builds a PDF export request from the settings in a UI panel and sends it off. Awake creates the
 * two request items and asks for the market list. Start registers the control listeners, then
 * pushes the defaults through those same listeners, then loads the item-type toggles. After that,
 * every control change writes string values straight into the shared config item. Generate wraps
 * both items in a new PDFExportModelV4 and hands it to an export handler, with a loading
 * notification showing while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PDFExportModelBuilder : MonoBehaviour
{
    public const string LAYOUT_LISTINGTEXT = "LAYOUT_LISTINGTEXT";
    public const string LAYOUT_LISTINGTILE = "LAYOUT_LISTINGTILE";

    public const string ORIENTATION_PORTRAIT = "portrait";
    public const string ORIENTATION_LANDSCAPE = "landscape";

    public const string QUALITY_HIGH = "high";
    public const string QUALITY_MEDIUM = "medium";
    public const string QUALITY_LOW = "low";

    /// <summary>
    /// These values match the name dropdown indices that NameDropDownListener tests: 0 and 1 turn
    /// on one name flag each, and 2 leaves both flags false.
    /// </summary>
    public enum NAME_DD
    {
        Name = 0,
        EnglishName = 1,
        NoName = 2
    }

    /// <summary>
    /// Indices 0 to 4 match the five show-code flags set in CodeDropDownListener. Index 5 leaves
    /// every flag false.
    /// </summary>
    public enum CODE_DD
    {
        Code1 = 0,
        Code2 = 1,
        Code3 = 2,
        MarketCode = 3,
        MarketCode2 = 4,
        NoCode = 5
    }

    /// <summary>
    /// FormatDropDownListener casts the dropdown index to this enum and sends the member name, so
    /// the order must match the dropdown options.
    /// </summary>
    public enum FORMAT_DD
    {
        A4 = 0,
        A3 = 1,
        Ledger = 2,
        Letter = 3
    }

    public enum CATEGORY_DD
    {
        NoCategory = 1,
        Category1 = 2,
        Category2 = 3,
        Category3 = 4,
        Category4 = 5
    }

    /// <summary>
    /// Item 1 carries the guideline element id and item 2 carries every PDF option. Both are
    /// created once in Awake, changed in place by the listeners, and added again to each model that
    /// Generate builds.
    /// </summary>
    private ExportModelV4.guidelineIdItem pdfExportModelItem1;
    private PDFExportModelV4.exportPDFItem pdfExportModelItem2;
    /// <summary>
    /// Market ids in the same order as the options appended to marketIdFieldDD, so a dropdown index
    /// maps straight to an id.
    /// </summary>
    private List<string> currentMarketIds;

    private ExportHandlerFactory _exportHandlerFactory;
    private ISessionInfo _sessionInfo;

    /// <summary>
    /// Zenject calls this through reflection. The export factory and session info it stores are
    /// read by SendExportPDF and SetDefaultValues.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(ExportHandlerFactory exportHandlerFactory, ISessionInfo sessionInfo)
    {
        _exportHandlerFactory = exportHandlerFactory;
        _sessionInfo = sessionInfo;
    }

    public Toggle listType;
    public Toggle previewType;
    public Dropdown nameFieldDD;
    public Dropdown categoryFieldDD;
    public Dropdown codeFieldDD;
    public Dropdown marketIdFieldDD;
    public Toggle highQuality;
    public Toggle mediumQuality;
    public Toggle lowQuality;
    public Dropdown printFormatDD;
    public Toggle landscape;
    public Toggle portrait;

    public Button generate;
    public Button closeButton;

    public Toggle groupByFurnitureToggle;
    public Toggle groupByShelfToggle;
    public Toggle groupByAccessoryToggle;

    public ItemTypeGroup itemTypeGroup;

    private void NameDropDownListener(int index)
    {
        // Exactly one flag becomes true for index 0 or 1. For example, index 1 gives showName
        // "false" and showName2 "true", and index 2 gives "false" for both.
        pdfExportModelItem2.showName.Val = (index == 0).ToString().ToLower();
        pdfExportModelItem2.showName2.Val = (index == 1).ToString().ToLower();
    }

    private void GroupByDropDownListener(int index)
    {
        // Index 0 turns category grouping off and groups by the accessory item type instead. Any
        // other index turns category grouping on and uses the index as the level, so index 3 sends
        // "3".
        if (index == 0)
        {
            pdfExportModelItem2.groupByCategory.Val = "false";
            pdfExportModelItem2.groupByItemType.Val = "accessory";
        }
        else
        {
            pdfExportModelItem2.groupByCategory.Val = "true";
            pdfExportModelItem2.groupByCategoryLevel.Val = index.ToString().ToLower();
        }
    }

    private void CodeDropDownListener(int index)
    {
        pdfExportModelItem2.showCode.Val = (index == 0).ToString().ToLower();
        pdfExportModelItem2.showCode2.Val = (index == 1).ToString().ToLower();
        pdfExportModelItem2.showCode3.Val = (index == 2).ToString().ToLower();
        pdfExportModelItem2.showMarketCode.Val = (index == 3).ToString().ToLower();
        pdfExportModelItem2.showMarketCode2.Val = (index == 4).ToString().ToLower();

        // Indices 3 and 4 are the two market-code choices, so only these show the market dropdown.
        // They need currentMarketIds to have been filled by OnMarketIdAvailable. Any other index
        // hides the dropdown and resets marketId to "0".
        if (index == 4 || index == 3)
        {
            marketIdFieldDD.gameObject.SetActive(true);
            pdfExportModelItem2.marketId.Val = currentMarketIds[marketIdFieldDD.value];
        }
        else
        {
            marketIdFieldDD.gameObject.SetActive(false);
            pdfExportModelItem2.marketId.Val = "0";
        }
    }

    private void MarketIdDropDownListener(int index)
    {
        pdfExportModelItem2.marketId.Val = currentMarketIds[index];
    }

    private void FormatDropDownListener(int index)
    {
        // For example, index 1 becomes "A3" and index 2 becomes "Ledger".
        pdfExportModelItem2.layout.size.Val = ((FORMAT_DD)index).ToString();
    }

    private void AddListeners ()
    {
        nameFieldDD.onValueChanged.AddListener(NameDropDownListener);
        categoryFieldDD.onValueChanged.AddListener(GroupByDropDownListener);
        marketIdFieldDD.onValueChanged.AddListener(MarketIdDropDownListener);
        codeFieldDD.onValueChanged.AddListener(CodeDropDownListener);
        printFormatDD.onValueChanged.AddListener(FormatDropDownListener);

        listType.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                // Only the toggle being switched on writes a value, so the toggle being switched
                // off can't overwrite it. This also holds for the quality and orientation toggles
                // below.
                if (isOn)
                {
                    pdfExportModelItem2.layout.layout.Val = LAYOUT_LISTINGTEXT;
                    pdfExportModelItem2.groupByCategory.Val = "true";

                    categoryFieldDD.gameObject.SetActive(true);
                    
                    // Order matters. Setting the furniture toggle fires its listener, and that
                    // listener forces the shelf toggle off. The shelf toggle has to be set after
                    // that so it stays on.
                    groupByFurnitureToggle.isOn = true;
                    groupByFurnitureToggle.gameObject.SetActive(false);
                    groupByShelfToggle.isOn = true;
                    groupByShelfToggle.gameObject.SetActive(false);
                    groupByAccessoryToggle.isOn = false;
                    groupByAccessoryToggle.gameObject.SetActive(false);
                       
                    // Applies the current category choice again, because the list layout brings
                    // the category dropdown back.
                    GroupByDropDownListener(categoryFieldDD.value);
                }
            }
        );

        previewType.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.layout.Val = LAYOUT_LISTINGTILE;
                    pdfExportModelItem2.groupByCategory.Val = "false";
                    // The tile layout drops category and item-type grouping. It shows furniture
                    // and shelf grouping, and turns furniture on and shelf off.
                    pdfExportModelItem2.groupByItemType.Val = null;
                    categoryFieldDD.gameObject.SetActive(false);

							groupByFurnitureToggle.isOn = true;
							groupByFurnitureToggle.gameObject.SetActive(true);
							groupByShelfToggle.isOn = false;
							groupByShelfToggle.gameObject.SetActive(true);
							groupByAccessoryToggle.isOn = false;
							groupByAccessoryToggle.gameObject.SetActive(false);
                }
            }
        );


        groupByFurnitureToggle.onValueChanged.AddListener(
            (isChecked) => {
                // XmlConvert writes the bool as "true" or "false". Furniture, shelf and accessory
                // form a chain: turning furniture off clears and hides shelf. If shelf actually
                // changes, its own listener then clears and hides accessory, because Unity raises
                // onValueChanged only when isOn changes.
                pdfExportModelItem2.groupByFurniture.Val = XmlConvert.ToString(isChecked);

                groupByShelfToggle.isOn = false;
                groupByShelfToggle.gameObject.SetActive(isChecked);
            }
        );

        groupByShelfToggle.onValueChanged.AddListener(
            (isChecked) => {
                pdfExportModelItem2.groupByShelf.Val = XmlConvert.ToString(isChecked);

						groupByAccessoryToggle.isOn = false;
						groupByAccessoryToggle.gameObject.SetActive(isChecked);
            }
        );

        groupByAccessoryToggle.onValueChanged.AddListener(
            (isChecked) => {
                // A null value removes the item-type grouping.
                pdfExportModelItem2.groupByItemType.Val = (isChecked) ? "accessory" : null ;
            }
        );



        highQuality.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.quality.Val = QUALITY_HIGH;
                }
            }
        );
        mediumQuality.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.quality.Val = QUALITY_MEDIUM;
                }
            }
        );
        lowQuality.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.quality.Val = QUALITY_LOW;
                }
            }
        );

        landscape.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.orientation.Val = ORIENTATION_LANDSCAPE;
                }
            }
        );
        portrait.onValueChanged.AddListener(
            delegate(bool isOn)
            {
                if (isOn)
                {
                    pdfExportModelItem2.layout.orientation.Val = ORIENTATION_PORTRAIT;
                }
            }
        );

        generate.onClick.AddListener(
            delegate
            {
                // A new model is built on each click, but it holds the same two item objects, so
                // any later UI change also alters items that were already passed on.
                PDFExportModelV4 exportModel = new PDFExportModelV4();
                exportModel.items.Add(pdfExportModelItem1);
                exportModel.items.Add(pdfExportModelItem2);

                SendExportPDF(exportModel);
            }
        );
        closeButton.onClick.AddListener(() => Destroy(gameObject));
    }

    private void SendExportPDF(IExportModel exportModel)
    {
        // The loading notification doubles as the cancel hook. Destroying it cancels the export,
        // and the handler reports completion through OnExportEnd.
        NotificationManagerLoading notManager = (NotificationManagerLoading)NotificationFactory.NotificationController.DisplayNotification(
            new NotificationDataLoading("guideline.3d.notification.generatingPDF"), NotificationSkin.Loading, true
        );
        // The handler is created for the current session element, and its type is PDF.
        var handler = _exportHandlerFactory.Create(_sessionInfo.ElementId, ExportType.PDF);
        notManager.OnDestroyEvent += handler.CancelExport;
        handler.CreateExport(exportModel, notManager.OnExportEnd);
    }

    private void SetDefaultValues()
    {
        // Invoking the events directly runs the listeners even when the dropdown already shows
        // that value. Setting value alone would raise the event only on a change.
        nameFieldDD.onValueChanged.Invoke(0);
        categoryFieldDD.onValueChanged.Invoke(3);
        codeFieldDD.onValueChanged.Invoke(0);
        printFormatDD.onValueChanged.Invoke(0);

        // Syncs what the dropdowns display with the values just applied. If a dropdown held a
        // different value, its listener fires again with the same index.
        nameFieldDD.value = 0;
        categoryFieldDD.value = 3;
        marketIdFieldDD.value = 0;
        codeFieldDD.value = 0;
        printFormatDD.value = 0;

        // Runs the list-layout setup, which also sets the three grouping toggles and applies
        // category level 3.
        listType.onValueChanged.Invoke(true);
        mediumQuality.onValueChanged.Invoke(true);
        landscape.onValueChanged.Invoke(true);

        // These assignments come after the listener calls, so they override what those calls
        // wrote. For example, groupByItemType ends as "false" and groupByShelf ends as "true".
        pdfExportModelItem1.type = "int";
        pdfExportModelItem1.key = "0";
        pdfExportModelItem1.val = _sessionInfo.ElementId;

        pdfExportModelItem2.type = "Guideline_Export_Config_PDF3D";
        pdfExportModelItem2.key = "1";
        pdfExportModelItem2.localeCode.Val = _sessionInfo.UserLanguageString;
        pdfExportModelItem2.groupById.Val = "true";
        pdfExportModelItem2.marketId.Val = "0";
        pdfExportModelItem2.showTurnoverValue.Val = "true";
        pdfExportModelItem2.showTurnoverPercentage.Val = "true";
        pdfExportModelItem2.showType.Val = "true";
        pdfExportModelItem2.showPrice.Val = "true";
        pdfExportModelItem2.showFacing.Val = "true";
        pdfExportModelItem2.showStock.Val = "true";
        pdfExportModelItem2.showVolume1.Val = "false";
        pdfExportModelItem2.showVolume2.Val = "false";
        pdfExportModelItem2.showHeaderDate.Val = "false";
        pdfExportModelItem2.showComment.Val =  "COMMENT_PRINT_NO";
        pdfExportModelItem2.groupByBay.Val = "true";
        pdfExportModelItem2.groupByHolder.Val = "true";
        pdfExportModelItem2.groupByCategory.Val = "true";
        pdfExportModelItem2.groupByFurniture.Val = "true";
        pdfExportModelItem2.groupByShelf.Val = "true";
        pdfExportModelItem2.colorCategoryLevel.Val = "0";
        pdfExportModelItem2.groupByItemType.Val = "false";
        pdfExportModelItem2.layout.page.Val = "PAGE_TWO";
        // The global-states string is stored with its angle brackets turned into XML entities.
        pdfExportModelItem2.globalStates.Val = GuidelineManager.GetInstance().GetSceneGlobalStatesString(false)
            .Replace("<", "&lt;").Replace(">", "&gt;");
        // If this changes the toggle, its listener writes groupByFurniture again and resets the
        // shelf toggle.
        groupByFurnitureToggle.isOn = true;
    }

    private void FillMarketIdDD (List<string> marketNames)
    {
        // Options are appended to the dropdown, not replaced, so each call adds to what is already
        // there.
        foreach (string market in marketNames)
        {
            marketIdFieldDD.options.Add(new Dropdown.OptionData {text = market});
        }
        // Updates the dropdown caption, which would otherwise stay out of date after options are
        // added in code.
        marketIdFieldDD.RefreshShownValue();
    }

    private void OnMarketIdAvailable(VO_Market[] allMarkets)
    {
        List<string> marketIdsNames = new List<string>();
        
        // Market names and ids are added in pairs, in the order of allMarkets, so names[i] and
        // currentMarketIds[i] describe the same market.
        List<string> documentMarketIds = new List<string>(SceneManager.GetInstance().DocumentMarketIdList);
        currentMarketIds = new List<string>();
        foreach (VO_Market market in allMarkets)
        {
            if (documentMarketIds.Contains(market.id))
            {
                marketIdsNames.Add(market.name);
                currentMarketIds.Add(market.id);
            }

            // Stops once as many names have been collected as the document has market ids. For
            // example, with 2 document ids, the loop ends at the second match.
            if (marketIdsNames.Count == documentMarketIds.Count)
                break;
        }

        FillMarketIdDD(marketIdsNames);
    }

    private void UpdateVisibleTypes(string[] toggles)
    {
        // Rebuilds the list on each call. Each entry's key is its position, so ["a", "b"] gives
        // keys 0 and 1.
        pdfExportModelItem2.visibleType.Clear();
        for (int i=0; i < toggles.Length; i++)
        {
            var newVisibleType = new ExportModelV4.VisibleTypeItem() 
                                                { Val = toggles[i], type = "string", key = i};

            pdfExportModelItem2.visibleType.Add(newVisibleType);
        }
    }

    private void Awake()
    {
        // The market list comes back through a callback, so currentMarketIds stays null until
        // OnMarketIdAvailable runs.
        ServicesManager.GetInstance().GetAllMarketsList(OnMarketIdAvailable);

        // The items must exist before Start, because AddListeners and SetDefaultValues write into
        // them.
        pdfExportModelItem1 = new ExportModelV4.guidelineIdItem();
        pdfExportModelItem2 = new PDFExportModelV4.exportPDFItem();
    }
    
    private void Start ()
    {
        // Listeners are registered first so that SetDefaultValues can set the defaults by invoking
        // them.
        AddListeners();
        SetDefaultValues();

        itemTypeGroup.LoadSceneItemTypeToggles(UpdateVisibleTypes);
    }

    /// <summary>
    /// Removes every listener that AddListeners registers on these controls.
    /// </summary>
    private void Destroy ()
    {
        nameFieldDD.onValueChanged.RemoveAllListeners();
        categoryFieldDD.onValueChanged.RemoveAllListeners();
        marketIdFieldDD.onValueChanged.RemoveAllListeners();
        codeFieldDD.onValueChanged.RemoveAllListeners();
        printFormatDD.onValueChanged.RemoveAllListeners();

        listType.onValueChanged.RemoveAllListeners();
        previewType.onValueChanged.RemoveAllListeners();

        highQuality.onValueChanged.RemoveAllListeners();
        mediumQuality.onValueChanged.RemoveAllListeners();
        lowQuality.onValueChanged.RemoveAllListeners();

        landscape.onValueChanged.RemoveAllListeners();
        portrait.onValueChanged.RemoveAllListeners();

        generate.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        groupByFurnitureToggle.onValueChanged.RemoveAllListeners();
        groupByShelfToggle.onValueChanged.RemoveAllListeners();
        groupByAccessoryToggle.onValueChanged.RemoveAllListeners();
    }
}
