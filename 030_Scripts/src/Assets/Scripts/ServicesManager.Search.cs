using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

public partial class ServicesManager
{
    /// <summary>
    /// Answer of the search service (/data/search/getlist?id=N): parses the listed value objects
    /// and hands them to the callback of the search request N.
    /// </summary>
    private void OnSearchGetListRequestAnswered(IHttpResponse response)
    {
        List<IElement> voElements = null;
        List<string> unavailableElementIds = null;

        if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
        {
            try
            {
                XmlDocument searchXmlDocument = new XmlDocument { XmlResolver = null };
                searchXmlDocument.LoadXml(response.Text);

                string dataToDeserialize = searchXmlDocument.ChildNodes[1].InnerXml;

                voElements = new List<IElement>();
                unavailableElementIds = new List<string>();

                if (!string.IsNullOrEmpty(dataToDeserialize))
                {
                    // Remark: Hack
                    StringWriter stringWriter = new StringWriter();
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                    xmlTextWriter.WriteStartElement("VO_Element_Array");
                    xmlTextWriter.WriteStartElement("array");
                    xmlTextWriter.WriteRaw(dataToDeserialize);
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.Flush();
                    StringReader stringReader = new StringReader(stringWriter.ToString());

                    XmlSerializer serializer = new XmlSerializer(typeof(VO_Element_Array));
                    VO_Element_Array elementsArray = (VO_Element_Array)serializer.Deserialize(stringReader);
                    if (elementsArray?.array != null)
                    {
                        voElements = elementsArray.array.Values.Cast<IElement>().ToList();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Invalid search list xml file! Exception : " + e + "\n");
                voElements = null;
                unavailableElementIds = null;
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        InvokeSearchRequestCallback(response.RequestURI, voElements, unavailableElementIds);
    }
}
