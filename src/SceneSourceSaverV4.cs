/*
 * Saves scene source to the older endpoints as a URL-encoded form field that holds a small XML
 * document with the id and source; sceneData is not used. The request type picks a guideline or
 * composite path, and no extra headers are sent. A reply counts as success only when the request
 * finished with a body that lacks the disconnected marker.
 */
using System.Text;
using System.Xml;
using UnityEngine;

public class SceneSourceSaverV4 : SceneSourceSaver
{
    private SceneSourceSaverV4(INetwork network, API api) : base(network, api)
    {
    }

    protected override string BuildRequestURI(string sceneId)
    {
        var uri = _requestType == SourceSaverRequestType.GUIDELINE
            ? $"{_api.Url}/data/guideline/savedocument"
            : $"{_api.Url}/data/composite3d/savexml";

        return uri;
    }

    protected override byte[] FillRequestPost(string sceneId, string sceneSource, string sceneData)
    {
        var buffer = new StringBuilder();

        // With the declaration omitted, id "a1" and source "s" give <params><item
        // key="id">a1</item><item key="data">s</item></params> before escaping.
        var xmlSettings = new XmlWriterSettings { OmitXmlDeclaration = true };

        var xmlWriter = XmlWriter.Create(buffer, xmlSettings);

        xmlWriter.WriteStartElement("params");
        xmlWriter.WriteStartElement("item");

        xmlWriter.WriteStartAttribute("key");
        xmlWriter.WriteString("id");
        xmlWriter.WriteEndAttribute();
        xmlWriter.WriteString(sceneId);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("item");
        xmlWriter.WriteStartAttribute("key");
        xmlWriter.WriteString("data");
        xmlWriter.WriteEndAttribute();
        xmlWriter.WriteString(sceneSource);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();

        // Flush pushes buffered output into the StringBuilder before it is read.
        xmlWriter.Flush();

        // Escaping keeps the XML's characters intact inside the form-encoded "parameters" field.
        var request = "parameters=" + WWW.EscapeURL(buffer.ToString());

        var bytes = Encoding.UTF8.GetBytes(request);
        if (bytes == null)
        {
            throw new System.Exception("Failed to encode xml.");
        }

        return bytes;
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return null;
    }

    protected override void OnSceneSourceSaved(IHttpResponse response, System.Action<bool> onSceneSourceSaved)
    {
        var result = false;
        if (response.StatusDone && response.Text != null && !response.Text.Contains("Status_Disconnected"))
        {
            result = true;
        }
        else
        {
            Logger.LogError("Error while saving scene source\n", null);
        }

        onSceneSourceSaved(result);
    }
}
