/*
 * Root of the serialized data: a metadata object that carries the editor version, then a children
 * list that the serializer fills with scene nodes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class GuidelineObject : IDataObject
{
    public GuidelineObject(string editorVersion)
    {
        _metadata = new Metadata(editorVersion);
        Children = new List<IDataObject>();
    }
    
    /// <summary>
    /// Private, but JsonProperty makes Json.NET write it.
    /// </summary>
    [JsonProperty(PropertyName = "metadata")] 
    private Metadata _metadata;
    
    [JsonProperty(PropertyName = "children")]
    public List<IDataObject> Children { get; private set; }

    private class Metadata
    {
        public Metadata(string editorVersion)
        {
            EditorVersion = editorVersion;
        }

        [JsonProperty(PropertyName = "editorVersion")]
        public string EditorVersion { get; private set; }
    }
}
