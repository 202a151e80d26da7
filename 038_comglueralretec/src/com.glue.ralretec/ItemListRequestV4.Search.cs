using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using IO = System.IO;

public partial class ItemListRequesterV4
{
    // Search request (/data/search/getlist): same "root/item" answer as the direct request, without missing ids
    private void OnInDirectRequestElementAvailable(IHttpResponse response, System.Action<List<ICatalogItem>, List<string>> onElementListReceivedCallback)
    {
        List<ICatalogItem> itemList = null;

        if (response.StatusDone)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response.Text);

                string innerXml = doc.ChildNodes[1].InnerXml;

                if (!string.IsNullOrEmpty(innerXml))
                {
                    using (IO::StringWriter strWriter = new IO::StringWriter())
                    using (XmlTextWriter xtreader = new XmlTextWriter(strWriter))
                    {
                        xtreader.WriteStartElement("VO_Element_Array");
                        xtreader.WriteStartElement("array");
                        xtreader.WriteRaw(innerXml);
                        xtreader.WriteEndElement();
                        xtreader.WriteEndElement();
                        xtreader.Flush();

                        IO::StringReader strReader = new IO::StringReader(strWriter.ToString());
                        XmlSerializer serializer = new XmlSerializer(typeof(VO_Element_Array));
                        VO_Element_Array cpi = (VO_Element_Array)serializer.Deserialize(strReader);

                        itemList = cpi?.array != null ? cpi.array.Values.Cast<ICatalogItem>().ToList() : new List<ICatalogItem>();
                    }
                }
                else
                {
                    itemList = new List<ICatalogItem>();
                }
            }
            catch (System.Exception e)
            {
                Logger.LogError("Invalid item search list xml file! Exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        onElementListReceivedCallback.Invoke(itemList, new List<string>());
    }
}
