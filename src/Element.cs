/*
 * Base class for elements read from JSON with opt-in serialization, holding the id, name, type and
 * a protected State that subclasses read for their flags. CreatorId walks from State to its
 * creation info to the user, logging and returning an empty string at the first missing level. The
 * date getters return null at a missing level without logging.
 */
using System;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class Element : IElement
{
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; private set; }

    [JsonProperty(PropertyName = "type")]
    public string Type { get; private set; } 
    
    /// <summary>
    /// Protected so subclasses can read state flags; it is null when the JSON has no state section.
    /// </summary>
    [JsonProperty(PropertyName = "state")]
    protected State State = null;

    public string CreatorId 
    {
        get 
        {
            if (State == null) 
            {
                Logger.LogError("Element " + Id + " state could not be deserialized! CreatorId is not available");
                return string.Empty;
            }
            if (State.CreationInfo == null) 
            {
                Logger.LogError("Element " + Id + " creation info could not be deserialized! CreatorId is not available");
                return string.Empty;
            }
            if (State.CreationInfo.User == null) 
            {
                Logger.LogError("Element " + Id + " creator id could not be deserialized!");
                return string.Empty;
            }
            
            return State.CreationInfo?.User?.Id;
        }
    }

    public DateTime? CreationDate => State?.CreationInfo?.Date;

    public DateTime? LastUpdateDate => State?.UpdateInfo?.Date;
}
