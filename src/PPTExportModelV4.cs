/*
 * PPT export document on ExportModelV4, serialized directly through JXmlUtils, where each
 * exportPPTItem gets a Layout whose type is set to the same layout config string the PDF export
 * uses.
 */
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class PPTExportModelV4 : ExportModelV4
{
    protected override string SerializeSubclass()
    {
        return JXmlUtils.SerializeToString(this);          
    }
    
    public class exportPPTItem : item
    { 
        public Layout layout;
        
        public exportPPTItem()
        {
            layout = new Layout();
            layout.type = "Guideline_Export_Config_PDF_Layout";
        }
    }
}
