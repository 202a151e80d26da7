/*
 * Describes the XML payload for an Excel export as a node document built on ExportModelV4, with
 * per-item grouping options and a list of named 3D zones that each hold item ids. Grouping values
 * and zone names pass through AddCData when they are assigned, and the XmlText, XmlElement and
 * XmlAttribute markers decide where each value lands in the output. Serialization writes the whole
 * object through JXmlUtils and then turns doubly escaped angle brackets back into literal ones.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class ExcelExportModelV4 : ExportModelV4
{
    protected override string SerializeSubclass()
    {
        // Text that comes out as "&amp;lt;" or "&amp;gt;" is a "&lt;" or "&gt;" whose ampersand
        // was escaped a second time, and these replacements turn it into a literal "<" or ">".
        return JXmlUtils
            .SerializeToString(this)
            .Replace("&amp;lt;", "<")
            .Replace("&amp;gt;", ">");
    }
    
    public class GroupByContainer
    {
        [XmlText]
        public string Val
        {
            get => val;
            set => val = AddCData(value);
        }
        
        /// <summary>
        /// This private property only holds the result of AddCData, so the getter of Val returns
        /// the converted value, not the raw input.
        /// </summary>
        private string val { get; set; }
    }
    
    public class GroupByZone
    {
        [XmlText]
        public string Val 
        { 
            get => val; 
            set => val = AddCData(value); 
        }
        private string val { get; set; }
    }
    
    public class Zone
    {
        private string _name;

        [XmlElement("zoneName")]
        public string Name
        {
            get => _name;
            set => _name = AddCData(value);
        }

        [XmlElement("zoneItemIds")]
        public ZoneItems ZoneItems { get; set; }

        /// <summary>
        /// Written as the zone's type attribute, and every new Zone starts with this fixed value.
        /// </summary>
        [XmlAttribute("type")]
        public string Type = "Guideline_Export_Config_Excel3DZone";
        
        public Zone()
        {
            ZoneItems = new ZoneItems();
        }
    }

    public class ZoneItems
    {
        [XmlElement("item")]
        public List<string> ItemIds { get; set; }
        
        public ZoneItems()
        {
            ItemIds = new List<string>();
        }
    }

    public class exportExcelItem : ExportModelV4.item
    {
        public GroupByContainer groupByContainer;
        public GroupByZone groupByZone;
        
        [XmlArrayItem("zone")]
        public List<Zone> zones;
        
        /// <summary>
        /// Every member is created here, so callers can set the groupings and add zones without
        /// null checks.
        /// </summary>
        public exportExcelItem()
        {
            groupByContainer = new GroupByContainer();
            groupByZone = new GroupByZone();
            zones = new List<Zone>();
        }
    }
}
