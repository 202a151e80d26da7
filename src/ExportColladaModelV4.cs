/*
 * Collada export document on ExportModelV4, serialized by JXmlUtils with no post-processing, whose
 * item type adds nothing to the base item.
 */
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class ExportColladaModelV4 : ExportModelV4
{
    protected override string SerializeSubclass()
    {
        return JXmlUtils.SerializeToString(this);
    }
    
    public class ExportColladaItem : item
    {
        
    }
}
