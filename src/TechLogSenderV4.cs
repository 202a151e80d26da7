/*
 * Posts tech logs as a compact XML document in a URL-escaped form field named parameters.
 * XmlSerializer writes a params root that holds the element id as itemId and each log as a log
 * element under logs.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class TechLogSenderV4 : LogSender<ITechLog> {

    protected override string BuildRequestURI()
    {
        return _api.Url + "/data/log/log3d";
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return null;
    }

    protected override byte[] FillRequestPost(List<ITechLog> techLogs)
    {
        // Every log must be a TechLogV4. Any other implementation throws InvalidCastException,
        // which the base sender catches and logs.
        List<TechLogV4> techLogsTemp = techLogs.ConvertAll<TechLogV4>((ITechLog techLog) =>
        {
            return (TechLogV4)techLog;
        });

        var techLogsPOST = new TechLogsPOST
        {
            ElementId = this.ElementId,
            TechLogs = techLogsTemp
        };

        // An empty namespace list drops the default xsi and xsd declarations from the root.
        var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
        XmlSerializer serializer = new XmlSerializer(typeof(TechLogsPOST));
        // No XML declaration and no whitespace, so the escaped body stays short.
        var settings = new XmlWriterSettings
        {
            Indent = false,
            OmitXmlDeclaration = true
        };
        using (var textWriter = new System.IO.StringWriter())
        {
            using (var xmlWriter = XmlWriter.Create(textWriter, settings))
            {
                serializer.Serialize(xmlWriter, techLogsPOST, ns);
                return System.Text.Encoding.UTF8.GetBytes("parameters=" + UnityEngine.WWW.EscapeURL(textWriter.ToString()));
            }
        }
    }

    [XmlRoot("params")]
    public class TechLogsPOST
    {
        [XmlElement(ElementName = "itemId")]
        public string ElementId { get; set; }

        [XmlArray(ElementName = "logs")]
        [XmlArrayItem(ElementName = "log")]
        public List<TechLogV4> TechLogs { get; set; }
    }
}
