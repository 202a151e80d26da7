/*
 * Posts the composite as URL-encoded XML parameters and reads the returned URL from the item
 * elements of the XML reply. Any parse failure is logged and reported to the callback as null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

public class CompositeExporterV4 : CompositeExporter
{
    private CompositeExporterV4(INetwork network, API api) : base(network, api)
    {
    }

    protected override void OnCompositeInfoReceived(IHttpResponse response, Action<string> onCompositeUrlReceived)
    {
        try
        {
            var doc = new XmlDocument();
            // With no resolver, the parser does not load external resources that the reply refers
            // to.
            doc.XmlResolver = null;
            doc.LoadXml(response.Text);
            var nodeList = doc.SelectNodes("//item");

            var URI = string.Empty;

            if (nodeList != null && nodeList.Count > 0)
            {
                // Each item overwrites URI, so when there are several items the text of the last
                // one is passed on.
                foreach (XmlNode node in nodeList)
                    URI = node.InnerText;
            }
            else
            {
                // With no items the callback still runs, and it receives the empty string rather
                // than null.
                Logger.LogError("No composite URL received!");
            }

            onCompositeUrlReceived(URI);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex.Message);
            Logger.LogError(ex.StackTrace);
            onCompositeUrlReceived(null);
        }
    }
    
    protected override string BuildRequestURI()
    {
        return $"{_api.Url}/data/composite3d/generateUrl";
    }

    protected override byte[] FillRequestPost(string compositeSource)
    {
        var stringBuilder = new StringBuilder();
        var writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true });
       
        writer.WriteStartElement("params");
        writer.WriteStartElement("item");
        writer.WriteStartAttribute("key");
        writer.WriteString("xml");
        writer.WriteEndAttribute();
        writer.WriteString(compositeSource);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.Flush();
        
        // The XML, shaped like <params><item key="xml">source</item></params>, is escaped and sent
        // as the single form field named parameters, which keeps the data ASCII.
        var data = "parameters=" + UnityEngine.WWW.EscapeURL(stringBuilder.ToString());
        return Encoding.ASCII.GetBytes(data);
    }
    
    protected override IHttpHeaders GetAdditionalHeaders() { return null; }
}
