/*
 * PDF export document on ExportModelV4, serialized through JXmlUtils without post-processing. Each
 * exportPDFItem starts with an empty shelf grouping and a Layout whose type is fixed to the PDF
 * layout config string.
 */
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class PDFExportModelV4 : ExportModelV4
{
    protected override string SerializeSubclass()
    {
        return JXmlUtils.SerializeToString(this);          
    }
    
    public class exportPDFItem : item
    { 
        public GroupByShelf groupByShelf;
        public Layout layout;
        
        public exportPDFItem()
        {
            groupByShelf = new GroupByShelf();
            layout = new Layout();
            layout.type = "Guideline_Export_Config_PDF_Layout";
        }
        
        public class GroupByShelf
        {
            [XmlText]
            public string Val 
            { 
                get => val; 
                // Shelf grouping text goes through AddCData on assignment, so reading Val returns
                // the converted text.
                set => val = AddCData(value); 
            }
            private string val { get; set; }
        }
    }
}
