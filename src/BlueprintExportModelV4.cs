/*
 * Builds the XML export request for a blueprint, rooted at a node element. Its blueprintExportItem
 * adds rotation, resolution, type, text-display and module-code settings to the settings of the
 * shared item. Each setting is a small wrapper whose text is stored inside CDATA, and the
 * inherited Serialize turns the whole model into the final string.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class BlueprintExportModelV4 : ExportModelV4 {
    /// <summary>
    /// Assigning Val stores the value inside a CDATA section, so reading Val back returns the
    /// wrapped text; the four wrappers below follow the same rule.
    /// </summary>
    public class ShootAngle {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ExportQuality {
        [XmlText]
        public string Val{
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class ExportType {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class DisplayTextOn {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    public class DisplayModuleCode {
        [XmlText]
        public string Val {
            get { return val; }
            set { val = AddCData(value); }
        }
        string val { get; set; }
    }

    [Serializable]
    public class blueprintExportItem : item {
        public ShootAngle rotation;
        public ExportQuality resolution;
        /// <summary>
        /// Written as a type element rather than exportType.
        /// </summary>
        [XmlElement("type")]
        public ExportType exportType;
        public DisplayTextOn displayTextOn;
        public DisplayModuleCode displayModuleCode;

        public blueprintExportItem() {
            rotation = new ShootAngle();
            resolution = new ExportQuality();
            exportType = new ExportType();
            displayTextOn = new DisplayTextOn();
            displayModuleCode = new DisplayModuleCode();
        }
    }

    /// <summary>
    /// Supplies the raw XML that ExportModelV4.Serialize then unescapes and trims.
    /// </summary>
    protected override string SerializeSubclass() {
        return JXmlUtils.SerializeToString(this);
    }
}
