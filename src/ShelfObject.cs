/*
 * Shelf-type scene node whose ids are optional and unchecked; null ids are left out of the JSON.
 */
using Newtonsoft.Json;

public class ShelfObject : SceneObject
{
    public ShelfObject(string id = null, string internalId = null) : base (SceneObjectType.shelf)
    {
        Id = id;
        InternalId = internalId;
    }
    
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }
    
    [JsonProperty(PropertyName = "internalId")]
    public string InternalId { get; private set; }
}
