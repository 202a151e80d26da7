using System.IO;
using System.Xml.Serialization;

namespace LORREDOR.Common.Runtime.Serialization.Xml
{
    /// <summary>
    /// Serializes an object to an XML string (with its XML declaration, without the xsi/xsd namespaces).
    /// </summary>
    public static class JXmlUtils
    {
        public static string SerializeToString(object obj)
        {
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding the
            // xsi and xsd declarations to the root element.
            ns.Add("", "");
            // The runtime type is serialized, not the declared one; a null obj throws here.
            var xmlSerializer = new XmlSerializer(obj.GetType());
            using (var writer = new StringWriter())
            {
                xmlSerializer.Serialize(writer, obj, ns);
                return writer.ToString();
            }
        }
    }
}
