/*
 * Finds when a guideline was last saved by POSTing its id to the change-list endpoint and scanning
 * the history that comes back. The XML reply is re-wrapped so that XmlSerializer can read its
 * entries. Only entries whose endpoint ends with the save-document path are kept, and the newest
 * of their converted timestamps is passed to the callback. A network failure, a parsing failure or
 * a history with no save events gives the callback null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class GuidelineSourceDateRequester : IGuidelineSourceDateRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IEncoding _encoding;

    public GuidelineSourceDateRequester(INetwork network, API api, IEncoding encoding)
    {
        _network = network;
        _api = api;
        _encoding = encoding;
    }

    public void Request(string guidelineId, Action<DateTime?> onSourceDateRetrieved)
    {
        if (onSourceDateRetrieved == null)
        {
            throw new ArgumentNullException("onSourceDateRetrieved");
        }
        
        if (string.IsNullOrEmpty(guidelineId))
        {
            throw new ArgumentNullException("guidelineId");
        }
        
        _network.SendRequestAsync(_api.Url + "/data/guideline/getchangelist",
            r =>
            {
                OnHistoryEventsReceived(r, onSourceDateRetrieved);
            },
            Priority.LOW, MethodType.POST, FillRequestPost(guidelineId));
    }

    private byte[] FillRequestPost(string guidelineId)
    {
        // For id "7" the body is parameters=%3Cid%3E7%3C%2Fid%3E, the XML fragment percent-escaped
        // as a form value.
        var idContent = "parameters=" + Uri.EscapeDataString("<id>" + guidelineId + "</id>");
        return _encoding.GetUTF8Bytes(idContent);
    }

    private void OnHistoryEventsReceived(IHttpResponse response, Action<DateTime?> onSourceDateRetrieved)
    {
        DateTime? latestSaveDate = null;
        if (response.StatusDone)
        {
            List<VO_History> elementVOs = DeserializeHistoryItemArray(response.Text);
            latestSaveDate = GetLatestSaveDate(elementVOs);
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        onSourceDateRetrieved.Invoke(latestSaveDate);
    }

    private DateTime? GetLatestSaveDate(List<VO_History> history)
    {
        DateTime? latestSaveDate = null;
        
        if (history == null)
        {
            Logger.LogError("History events list is null, cannot retrieve last save event!");
            return latestSaveDate;
        }

        List<VO_History> saveEvents =
            history
                .Where(h => h.endpoint.EndsWith("/data/guideline/savedocument"))
                .ToList();
        foreach (var saveEvent in saveEvents)
        {
            var saveEventDateTime = DateUtils.TimestampToDateTime(saveEvent.date);
            // Keeps the maximum: if the save events convert to 10:00 and then 09:00, the first
            // sets the value and the second is not later, so 10:00 is returned; with no save
            // events the result stays null.
            if (latestSaveDate == null || saveEventDateTime > latestSaveDate)
            {
                latestSaveDate = saveEventDateTime;
            }
        }

        return latestSaveDate;
    }
    
    private List<VO_History> DeserializeHistoryItemArray(string xmlString)
    {
        // Slice Xml string to get only the array
        // so that we can deserialize it with the good VO (VO_Element_Array)
        
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            // Takes the inner markup of the document's second top-level node, the one after the
            // first node (such as an XML declaration); InnerXml leaves out that node's own tags.
            var xmlContent = doc.ChildNodes[1].InnerXml;

            if (!string.IsNullOrEmpty(xmlContent))
            {
                var sw = new StringWriter();
                var writer = new XmlTextWriter(sw);
                // Wraps the entries in VO_Element_Array and array elements so XmlSerializer can
                // map them onto that type.
                writer.WriteStartElement("VO_Element_Array");
                writer.WriteStartElement("array");
                writer.WriteRaw(xmlContent);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Flush();
                var reader = new StringReader(sw.ToString());

                var serialiser = new XmlSerializer(typeof(VO_Element_Array));
                try
                {
                    VO_Element_Array al = (VO_Element_Array) serialiser.Deserialize(reader);
                    if (al != null && al.array != null && al.array.Count > 0)
                    {
                        // The array exposes Count and Values, so its values are copied out and
                        // each one is cast to VO_History; an element that is not a history entry
                        // throws and is caught below.
                        VO_Element[] tempVoVarArray = new VO_Element[al.array.Count];
                        al.array.Values.CopyTo(tempVoVarArray, 0);
                        return tempVoVarArray.Cast<VO_History>().ToList();
                    }
                    else
                    {
                        Logger.LogError("Element array is empty");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Error while deserializing VO_History array. Exception : " + e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogError("DeserializeHistoryItemArray exception : " + e);
        }
        // Null is also returned on empty content or an empty array; GetLatestSaveDate then logs it
        // and yields null.
        return null;
    }
}
