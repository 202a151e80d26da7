/*
 * Holds a single action text that Json.NET writes under the "action" key; only the private
 * constructor sets it.
 */
using Newtonsoft.Json;

public class ActionLog : IActionLog
{
    [JsonProperty(PropertyName = "action")]
    public string Action { get; }

    private ActionLog(string action)
    {
        Action = action;
    }
}
