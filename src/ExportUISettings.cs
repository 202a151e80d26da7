/*
 * JSON shape of the four view toggles also held by DocumentGlobalStates, using camelCase property
 * names.
 */
using Newtonsoft.Json;

public class ExportUISettings {
    [JsonProperty(PropertyName = "showGrid")]
    public bool ShowGrid { get; set; }
    [JsonProperty(PropertyName = "showBackground")]
    public bool ShowBackground { get; set; }
    [JsonProperty(PropertyName = "showNotes")]
    public bool ShowNotes { get; set; }
    [JsonProperty(PropertyName = "showRulers")]
    public bool ShowRulers { get; set; }
}
