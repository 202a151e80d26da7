/*
 * Builds the POST body and parses the reply for catalog item lists, choosing one of two modes by
 * whether the filter carries item ids. With ids, it posts an XML id list to the item-details
 * endpoint. The reply becomes catalog items plus the requested ids that the reply left out.
 * Without ids, it wraps the filter in a search object, serializes it and posts it to the search
 * endpoint. BuildRequestURI, FillRequestPost and OnElementsAvailable apply the same ids test, so a
 * filter stays in one mode throughout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using IO = System.IO;

public partial class ItemListRequesterV4 : ElementListRequester<ICatalogItem, ICatalogItemFilter>
{
    public ItemListRequesterV4(INetwork network, API api) : base(network, api) { }

    protected override string BuildRequestURI(ICatalogItemFilter filter)
    {
        // For item id list => Use item details webservice : /data/content/get
        // For anything else => Use item list webservice : /data/search/getlist
        return filter.Ids != null && filter.Ids.Count > 0 ? _api.Url + "/data/content/get" : _api.Url + "/data/search/getlist";
    }

    protected override MethodType GetMethodType()
    {
        return MethodType.POST;
    }

    /// <summary>
    /// In search mode the filter is cast with as, so a filter that isn't a VO_Search_Filter reaches
    /// the search object as null.
    /// </summary>
    protected override byte[] FillRequestPost(ICatalogItemFilter filter)
    {
        // If the filter contains a list of catalog item ids, this is a direct call for catalog items
        // It prevents us from using the VO_Search by this way
        return filter.Ids != null && filter.Ids.Count > 0 ? GetPostDataForDirectRequest(filter) : GetPostDataForIndirectRequest(filter as VO_Search_Filter);
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return null;
    }

    /// <summary>
    /// Skips null or empty ids and turns visibility checking off, then URL-escapes the whole XML as
    /// the value of the parameters form field. For example, ids ["A", "", "B"] give
    /// &lt;list&gt;&lt;idList&gt;&lt;id&gt;A&lt;/id&gt;&lt;id&gt;B&lt;/id&gt;&lt;/idList&gt;&lt;checkVisible&gt;false&lt;/checkVisible&gt;&lt;/list&gt;
    /// before escaping.
    /// </summary>
    private byte[] GetPostDataForDirectRequest(ICatalogItemFilter filter)
    {
        var sb = new StringBuilder();
        sb.Append("<list>");
        sb.Append("<idList>");

        foreach (var id in filter.Ids)
        {
            if (string.IsNullOrEmpty(id)) continue;
            sb.AppendFormat("<id>{0}</id>", id);
        }

        sb.Append("</idList>");
        sb.Append("<checkVisible>false</checkVisible>");
        sb.Append("</list>");

        return Encoding.UTF8.GetBytes("parameters=" + WWW.EscapeURL(sb.ToString()));
    }

    private byte[] GetPostDataForIndirectRequest(VO_Search_Filter searchFilter)
    {
        // The search filter goes in under key 0 of the search's filter dictionary.
        VO_Search search = new VO_Search
        {
            filter = new SerializableDictionary<int, VO_Search_Filter>
            {
                { 0, searchFilter }
            }
        };

        return RequestPostData(search);
    }

    private byte[] RequestPostData(VO_Search search)
    {
        //Waking all data into one string to post with the web request
        IO::StringWriter stringWriter = new IO::StringWriter();

        XmlSerializer serializer = new XmlSerializer(typeof(VO_Search));
        // XmlSerializer writes an XML declaration before the root element, which is why the root
        // is taken as FirstChild.NextSibling below.
        serializer.Serialize(stringWriter, search);

        //Puting all data into a document to alow us to read out the content
        XmlDocument document = new XmlDocument();
        document.LoadXml(stringWriter.ToString());

        //Selecting the content of the search element of the posted XML only 
        XmlNode xmlNode = document.FirstChild.NextSibling;

        // Only the root's inner XML is kept, rewrapped in a search element with a type attribute
        // in place of the serializer's own root element. The result is URL-escaped as UTF-8.
        var builder = "parameters=" + WWW.EscapeURL("<search type=\"VO_Search\">" + xmlNode.InnerXml + "</search>", Encoding.UTF8);
        return Encoding.UTF8.GetBytes(builder);
    }

    protected override void OnElementsAvailable(IHttpResponse response, ICatalogItemFilter filter, System.Action<List<ICatalogItem>, List<string>> onElementListReceivedCallback)
    {
        if (filter.Ids != null && filter.Ids.Count > 0)
        {
            OnDirectRequestElementAvailable(response, filter, onElementListReceivedCallback);
            return;
        }

        OnInDirectRequestElementAvailable(response, onElementListReceivedCallback);
    }

    /// <summary>
    /// Invokes the callback with the parsed items, or null when nothing could be read, together
    /// with the requested ids the reply did not contain.
    /// </summary>
    private void OnDirectRequestElementAvailable(IHttpResponse response, ICatalogItemFilter filter, System.Action<List<ICatalogItem>, List<string>> onElementListReceivedCallback)
    {
        VO_Element[] elementArray = null;
        List<ICatalogItem> itemList = null;
        // Starts as a copy of every requested id, and each returned id is removed from it. For
        // example, requesting [A, B, C] and getting A and C back leaves [B]. A failed status or
        // parse error leaves the full list.
        List<string> unavailableItemIds = filter.Ids.ToList();

        if (response.StatusDone)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the reply fetches no external resources it refers to.
            doc.XmlResolver = null;

            try
            {
                try
                {
                    doc.LoadXml(response.Text);
                }
                catch (XmlException e)
                {
                    Logger.LogError("Could not load XML " + response.Text + ": " + e.Message);
                    // Unparseable text ends the call here, with every requested id reported as
                    // unavailable.
                    onElementListReceivedCallback.Invoke(null, unavailableItemIds);
                    return;
                }

                // ChildNodes[1] is the second top-level node, the root after the declaration, and
                // its inner XML holds the element entries.
                string innerXml = doc.ChildNodes[1].InnerXml;

                if (!string.IsNullOrEmpty(innerXml))
                {
                    // This is to get "VO_Element_Array" for deserializing and converting part of xml into "VO_Element[] elementArray"

                    using (IO::StringWriter strWriter = new IO::StringWriter())
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(strWriter))
                    {
                        // The entries are wrapped in VO_Element_Array and array elements so that
                        // XmlSerializer reads them as that type's array member.
                        xmlWriter.WriteStartElement("VO_Element_Array");
                        xmlWriter.WriteStartElement("array");
                        xmlWriter.WriteRaw(innerXml);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                        xmlWriter.Flush();

                        IO::StringReader strReader = new IO::StringReader(strWriter.ToString());
                        XmlSerializer serializer = new XmlSerializer(typeof(VO_Element_Array));

                        try
                        {
                            VO_Element_Array deserializedArray = (VO_Element_Array)serializer.Deserialize(strReader);

                            if (deserializedArray?.array != null && deserializedArray.array.Count > 0)
                            {
                                elementArray = new VO_Element[deserializedArray.array.Count];
                                deserializedArray.array.Values.CopyTo(elementArray, 0);
                                foreach (var item in elementArray)
                                {
                                    // An id not in the list, such as an unrequested one or one
                                    // returned twice, is only logged. Remove drops one occurrence
                                    // per returned element.
                                    if (unavailableItemIds.Contains(item.id))
                                    {
                                        unavailableItemIds.Remove(item.id);
                                    }
                                    else
                                    {
                                        Logger.Log("unavailable item ids does not contains = " + item.id + "\n");
                                    }
                                }
                            }
                            else
                            {
                                Logger.LogError("All requested ids are unavailable!\n");
                            }
                        }
                        catch (System.Exception e)
                        {
                            Logger.LogError("Error while deserializing VO_Element_Array. Exception : " + e + "\n");
                        }
                    }
                }
                else
                {
                    Logger.LogError("items list is empty!\n");
                }
            }
            catch (System.Exception e)
            {
                Logger.LogError("Invalid item-get-list xml file! Exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        try
        {
            // Cast runs lazily, so an element that doesn't implement ICatalogItem throws inside
            // ToList and itemList stays null.
            itemList = elementArray != null ? elementArray.Cast<ICatalogItem>().ToList() : null;
        }
        catch (System.Exception e)
        {
            Logger.LogError("Error while casting List<IElement> to List<ICatalogItem> : " + e + "\n");
        }

        // Every path except the early return above reaches this line, so the callback runs once
        // per response.
        onElementListReceivedCallback.Invoke(itemList, unavailableItemIds);
    }
}
