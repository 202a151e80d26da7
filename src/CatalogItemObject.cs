/*
 * Scene-tree node of catalogItem type with an external id and an internal id, both checked at
 * construction, plus a flag that marks the item as new.
 */
using System;
using Newtonsoft.Json;

public class CatalogItemObject : SceneObject
{
    public CatalogItemObject(string id, string internalId) : base(SceneObjectType.catalogItem)
    {
        // Null, empty or "-1" in either id throws. The serializer catches this and skips the
        // item's own node.
        if (string.IsNullOrEmpty(id) || id.Equals("-1"))
            throw new Exception($"Unsupported external id {id}, will not create a CatalogItemObject");
        Id = id;
        
        if (string.IsNullOrEmpty(internalId) || internalId.Equals("-1"))
            throw new Exception($"Unsupported internal id {internalId}, will not create a CatalogItemObject");
        InternalId = internalId;
    }    
    
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }
    
    [JsonProperty(PropertyName = "internalId")]
    public string InternalId { get; private set; }
    
    [JsonProperty(PropertyName = "isNew")]
    public bool IsNew { get; set; }
}
