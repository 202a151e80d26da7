/*
 * Requests a folder list with a POST and turns the XML reply into IFolderItem objects.
 * BuildRequestURI picks the endpoint from the filter's request type. FillRequestPost serializes
 * the filter inside a VO_Search, rewraps the result in a search element and URL-encodes it as a
 * form body. OnElementsAvailable parses the reply through DeserializeFolderItemArray and then
 * always calls the callback, passing a null list whenever the request, the parse or the content
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public class FolderListRequesterV4 : ElementListRequester<IFolderItem, IFolderItemFilter>
{
    private FolderListRequesterV4(INetwork network, API api)
        : base(network, api)
    {
    }

    protected override string BuildRequestURI(IFolderItemFilter filter)
    {
        if (filter.FoldersRequestType is null)
        {
            Logger.LogError("No folder request type specified in the filter");
            throw new ArgumentNullException(nameof(filter.FoldersRequestType));
        }

        // Personal selects the user-folder endpoint, and any other non-null type selects the
        // category-subtree endpoint.
        return filter.FoldersRequestType == FolderItemRequestType.Personal
            ? _api.Url + "/data/category/getuserfolder"
            : _api.Url + "/data/search/getcategorysubtree";
    }


    protected override MethodType GetMethodType() => MethodType.POST;

    protected override byte[] FillRequestPost(IFolderItemFilter filter)
    {
        // The filter is the single entry in the dictionary, under key 0.
        var voSearch = new VO_Search
        {
            filter = new SerializableDictionary<int, VO_Search_Filter>
            {
                { 0, filter as VO_Search_Filter }
            }
        };

        var sw = new StringWriter();
        new XmlSerializer(typeof(VO_Search)).Serialize(sw, voSearch);

        var xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(sw.ToString());

        // FirstChild is the XML declaration that XmlSerializer writes, so NextSibling is the
        // VO_Search root. Taking its InnerXml keeps the child elements but drops the root tag and
        // its namespace attributes.
        var searchElementNode = xmlDocument.FirstChild!.NextSibling;
        // The body has the form parameters=%3Csearch…: the rewrapped XML is percent-escaped as
        // UTF-8.
        var xRequest = "parameters=" + WWW.EscapeURL("<search type=\"VO_Search\">" + searchElementNode!.InnerXml + "</search>", Encoding.UTF8);
        return Encoding.UTF8.GetBytes(xRequest);
    }

    protected override IHttpHeaders GetAdditionalHeaders() => null;

    protected override void OnElementsAvailable(IHttpResponse response, IFolderItemFilter filter, Action<List<IFolderItem>, List<string>> onElementListReceivedCallback)
    {
        // The list stays null for a failed request or an empty body, and the callback then
        // receives null.
        List<IFolderItem> folderList = null;
        if (response.StatusDone)
        {
            if (!string.IsNullOrEmpty(response.Text))
            {
                folderList = DeserializeFolderItemArray(response.Text);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
        
        onElementListReceivedCallback(folderList, null);
    }

    private List<IFolderItem> DeserializeFolderItemArray(string xmlString)
    {
        try
        {
            var parsedDoc = new XmlDocument();
            parsedDoc.XmlResolver = null;
            parsedDoc.LoadXml(xmlString);

            // Index 1 assumes node 0 is the declaration. Any failure here, including a missing
            // node, is caught below and yields null.
            var inner = parsedDoc.ChildNodes[1].InnerXml;

            if (!string.IsNullOrEmpty(inner))
            {
                // This rebuilds the content as
                // <VO_Element_Array><array>…</array></VO_Element_Array> so that XmlSerializer can
                // map it. WriteRaw inserts the inner markup without escaping it.
                var sw = new StringWriter();
                var xw = new XmlTextWriter(sw);
                xw.WriteStartElement(typeof(VO_Element_Array).Name);
                xw.WriteStartElement("array");
                xw.WriteRaw(inner);
                xw.WriteEndElement();
                xw.WriteEndElement();
                xw.Flush();

                var reader = new StringReader(sw.ToString());
                var deserializer = new XmlSerializer(typeof(VO_Element_Array));
                try
                {
                    var deserializedObject = (VO_Element_Array)deserializer.Deserialize(reader);

                    if (deserializedObject?.array != null && deserializedObject.array.Count > 0)
                    {
                        // The values are copied in the collection's enumeration order. A failed
                        // cast to IFolderItem is caught by the inner handler.
                        var array = new VO_Element[deserializedObject.array.Count];
                        deserializedObject.array.Values.CopyTo(array, 0);
                        return array.Cast<IFolderItem>().ToList();
                    }

                    Logger.LogError("Element array is empty\n");
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while deserializing VO_Element_Array. Exception : " + ex + "\n");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("ParseVoElementArray exception : " + ex + "\n");
        }

        // Every failure path, and an empty array, ends here.
        return null;
    }
}
