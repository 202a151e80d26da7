/*
 * One remote update rule read from JSON, with the date and version kept as strings until the
 * checker parses them.
 */
using Newtonsoft.Json;

public class UpdateRequiredConfig
{
    [JsonProperty("blockDisplayDate")] public string BlockDisplayDate { get; set; }
    
    [JsonProperty("minimalRequiredVersion")]
    public string MinimalRequiredVersion { get; set; }
    
    [JsonProperty("notifyDaysDuration")] public int NotifyDaysDuration { get; set; }
}
