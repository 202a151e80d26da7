/*
 * Base model for XML export requests: a flat list of item elements, each built from wrapper
 * objects whose text is usually stored pre-wrapped in CDATA, and whose typed wrappers carry a type
 * attribute that stays "null" until a value is assigned. A subclass produces the raw XML in
 * SerializeSubclass. Serialize then turns escaped angle brackets back into markup so the CDATA
 * wrappers and any embedded XML take effect, logs the result, and has TrimXml flatten it to one
 * line with escaped quotes and no leading tag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

public abstract class ExportModelV4 : IExportModel {
    /// <summary>
    /// XmlInclude lets the serializer accept each listed subclass inside the baseItem list and mark
    /// it with an xsi:type attribute.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(guidelineIdItem))]
    [XmlInclude(typeof(PDFExportModelV4.exportPDFItem))]
    [XmlInclude(typeof(PNGExportModelV4.exportPNGItem))]
    [XmlInclude(typeof(ExcelExportModelV4.exportExcelItem))]
    [XmlInclude(typeof(PPTExportModelV4.exportPPTItem))]
    [XmlInclude(typeof(BlueprintExportModelV4.blueprintExportItem))]
    [XmlInclude(typeof(ExportColladaModelV4.ExportColladaItem))]
    public class baseItem {
        /// <summary>
        /// Both fields become attributes of the item element and stay out of the output while null.
        /// </summary>
        [XmlAttribute]
        public string key;

        [XmlAttribute]
        public string type;
    }

    [Serializable]
    public class guidelineIdItem : baseItem{
        [XmlText]
        public string val;
    }

    [Serializable]
    public class item : baseItem {
        public LocalCode localeCode;
        public CurrencyCode currencyCode;
        public TurnoverDataFilter turnoverDataFilter;
        public GroupById groupById;
        public GroupByCategory groupByCategory;
        public GroupByCategoryLevel groupByCategoryLevel;
        public GroupByItemType groupByItemType;
        public GroupByBay groupByBay;
        public GroupByFurniture groupByFurniture;
        public GroupByHolder groupByHolder;
        public ColorCategoryLevel colorCategoryLevel;
        /// <summary>
        /// A list of VisibleTypeItem entries, each keyed by an integer attribute.
        /// </summary>
        public List<VisibleTypeItem> visibleType;
        public MarketId marketId;
        public ShowTurnoverValue showTurnoverValue;
        public ShowTurnoverPercentage showTurnoverPercentage;
        public ShowName2 showName2;
        public PointOfSaleCount pointOfSaleCount;
        public ShowName showName;
        public ShowType showType;
        public ShowPrice showPrice;
        public ShowFacing showFacing;
        public ShowStock showStock;
        public ShowCode showCode;
        public ShowCode2 showCode2;
        public ShowCode3 showCode3;
        public ShowMarketCode showMarketCode;
        public ShowMarketCode2 showMarketCode2;
        public ShowVolume1  showVolume1;
        public ShowVolume2  showVolume2;
        public ShowHeaderDate showHeaderDate;
        public ShowComment showComment;
        public ShowDimension showDimensions;
        public Stat stat;
        public Preview3DURL preview3DURL;
        public GlobalStates globalStates;

        /// <summary>
        /// Creating every wrapper up front means each setting is written as an element even when
        /// never set, either empty or with type="null", instead of being left out as a null
        /// reference would be.
        /// </summary>
        public item() {
            localeCode = new LocalCode();
            currencyCode = new CurrencyCode();
            turnoverDataFilter = new TurnoverDataFilter();
            groupById = new GroupById();
            groupByCategory = new GroupByCategory();
            groupByCategoryLevel = new GroupByCategoryLevel();
            groupByItemType = new GroupByItemType();
            groupByBay = new GroupByBay();
            groupByFurniture = new GroupByFurniture();
            groupByHolder = new GroupByHolder();
            colorCategoryLevel = new ColorCategoryLevel();
            visibleType = new List<VisibleTypeItem>();
            marketId = new MarketId();
            showTurnoverValue = new ShowTurnoverValue();
            showTurnoverPercentage = new ShowTurnoverPercentage();
            showName2 = new ShowName2();
            pointOfSaleCount = new PointOfSaleCount();
            showName = new ShowName();
            showType = new ShowType();
            showPrice = new ShowPrice();
            showFacing = new ShowFacing();
            showStock = new ShowStock();
            showCode = new ShowCode();
            showCode2 = new ShowCode2();
            showCode3 = new ShowCode3();
            showMarketCode = new ShowMarketCode();
            showMarketCode2 = new ShowMarketCode2();
            showVolume1 = new ShowVolume1();
            showVolume2 = new ShowVolume2();
            showHeaderDate = new ShowHeaderDate();
            showComment = new ShowComment();
            showDimensions = new ShowDimension();
            stat = new Stat();
            preview3DURL = new Preview3DURL();
            globalStates = new GlobalStates();
        }
    }

    public class LocalCode {
        /// <summary>
        /// The type tag starts as "null" and switches to "string" when Val is assigned; Val holds
        /// the CDATA-wrapped text, e.g. assigning fr gives &lt;![CDATA[fr]]&gt;.
        /// </summary>
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                // Setting Val always overwrites the type, so even an empty or null assignment
                // changes it from "null" to "string".
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class CurrencyCode {
        [XmlAttribute] 
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class TurnoverDataFilter {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set { 
                // Unlike its neighbours the value is stored without CDATA, so markup in it
                // survives Serialize's unescaping as real elements, and whitespace next to tags is
                // stripped by TrimXml.
                val = value;
                // Tags the value with this record-type name instead of string or int.
                type = "Turnover_Data_Filter_VO";
            }
        }
        string val { get; set; }
    }

    /// <summary>
    /// Untyped wrapper: no type attribute, only the CDATA-wrapped text; the same shape repeats in
    /// GroupByCategory and the other untyped wrappers.
    /// </summary>
    public class GroupById {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class GroupByCategory{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class GroupByCategoryLevel {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                // Integer-valued settings are tagged int here, though the text is still stored as
                // a CDATA string.
                type = "int";
            }
        }
        string val { get; set; }
    }

    public class GroupByItemType {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class GroupByBay {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class GroupByFurniture {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class GroupByHolder {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ColorCategoryLevel {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "int";
            }
        }
        string val { get; set; }
    }

    /// <summary>
    /// The separate namespace keeps this type's XML name item from clashing with the item class
    /// above.
    /// </summary>
    [XmlType("item", Namespace = "VisibleTypeNamespace")]
    public class VisibleTypeItem {
        [XmlAttribute]
        public string type = "null";

        /// <summary>
        /// Written as a numeric attribute; type stays "null" here because nothing in this class
        /// changes it.
        /// </summary>
        [XmlAttribute]
        public int key;
        [XmlText]
        public string Val {
            get { return val; }
            // Stored as given, without CDATA.
            set { val = value; }
        }
        string val { get; set; }
    }

    /// <summary>
    /// LayoutChild, Size, Orientation, Quality and Page share the string-typed CDATA shape and are
    /// grouped under Layout.
    /// </summary>
    public class LayoutChild {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Size {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Orientation {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Quality {
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Page{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Layout {
        /// <summary>
        /// Unlike the leaf wrappers, type has no default, so the attribute is omitted until
        /// assigned.
        /// </summary>
        [XmlAttribute]
        public string type;
        public LayoutChild layout;
        public Size size;
        public Orientation orientation;
        public Quality quality;
        public Page page;

        /// <summary>
        /// Creates all five children so each is written, as in item.
        /// </summary>
        public Layout() {
            layout = new LayoutChild();
            size = new Size();
            orientation = new Orientation();
            quality = new Quality();
            page = new Page();
        }
    }

    /// <summary>
    /// Tagged int once set.
    /// </summary>
    public class MarketId{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "int";
            }
        }
        string val { get; set; }
    }

    /// <summary>
    /// The Show wrappers below carry only CDATA text and no type attribute, except ShowComment,
    /// which is tagged string once set.
    /// </summary>
    public class ShowTurnoverValue {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowTurnoverPercentage{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowName2{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class PointOfSaleCount{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class ShowName{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowType {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowPrice {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowFacing{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowStock{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowCode{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowCode2{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowCode3{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowMarketCode {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowMarketCode2{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowVolume1{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowVolume2{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowHeaderDate{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ShowComment{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class ShowDimension{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    /// <summary>
    /// Stat and Preview3DURL follow the string-typed CDATA shape.
    /// </summary>
    public class Stat{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    public class Preview3DURL{
        [XmlAttribute]
        public string type = "null";
        [XmlText]
        public string Val {
            get { return val; }
            set {
                val = AddCData(value);
                type = "string";
            }
        }
        string val { get; set; }
    }

    /// <summary>
    /// Stored raw, without CDATA and without a type attribute, so XML text put here becomes nested
    /// elements of globalStates once Serialize unescapes it.
    /// </summary>
    public class GlobalStates{
        [XmlText]
        public string Val {
            get { return val; }
            set { val = value; }
        }
        string val { get; set; }
    }

    
    /// <summary>
    /// Each entry is written as a repeated item element directly under the root, with no wrapping
    /// list element; derived entries carry xsi:type.
    /// </summary>
    [XmlElement("item")]
    public List<baseItem> items { get; set; }

    /// <summary>
    /// Starts empty, so serializing a fresh model writes no item elements.
    /// </summary>
    public ExportModelV4() {
        items = new List<baseItem>();
    }

    public string Serialize() {
        var serialized = SerializeSubclass();
        // Turns &lt; and &gt; back into < and >, so the <![CDATA[ and ]]> wrappers from AddCData
        // and any raw XML in plain-text fields become markup; angle brackets inside values are
        // unescaped too.
        serialized=serialized.Replace("&lt;","<").Replace("&gt;",">");
        // Logs the untrimmed XML, before line breaks and the leading tag are removed.
        Logger.Log("Export resulting serialized XML = "+serialized);
        return TrimXml(serialized);
    }

    /// <summary>
    /// Applied in order: strip all line breaks, replace each " with \", trim, drop whitespace after
    /// &gt; and before &lt;, remove the first tag, then turn &amp;amp; into %26. For example
    /// &lt;?xml version="1.0"?&gt;, a line break, then &lt;node&gt;  &lt;item key="k"
    /// /&gt;&lt;/node&gt; becomes &lt;node&gt;&lt;item key=\"k\" /&gt;&lt;/node&gt;; when no
    /// declaration leads, the root's opening tag is the one removed. Line breaks inside CDATA
    /// values are removed as well.
    /// </summary>
    private string TrimXml(string xml) {
        return Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(xml, @"\r\n?|\n", "").Replace("\"", @"\""").Trim(), @">\s+", ">"), @"\s+<", "<"), @"^<.*?>", "").Replace("&amp;", "%26");
    }

    /// <summary>
    /// A null value yields an empty section, &lt;![CDATA[]]&gt;, since concatenating null adds
    /// nothing.
    /// </summary>
    public static string AddCData(string value) {
        return "<![CDATA[" + value + "]]>";
    }

    /// <summary>
    /// Implemented per export format to return the model as XML, which Serialize then
    /// post-processes.
    /// </summary>
    protected abstract string SerializeSubclass();
}
