/*
 * Base scene-tree node: a type written by enum name under "type", a children list, and an optional
 * note that the serializer leaves out when it is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class SceneObject : ISceneObject
{
    public SceneObject(SceneObjectType type)
    {
        ObjectType = type;
        Children = new List<IDataObject>();
    }
    
    [JsonProperty(PropertyName = "type")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.ComponentModel.DefaultValue(null)] 
    public SceneObjectType ObjectType { get; private set; }
    
    [JsonProperty(PropertyName = "children")]
    public List<IDataObject> Children { get; private set; }
    
    [JsonProperty(PropertyName = "note")]
    public string NoteComment{ get; set; }
}
