/*
 * Holds one user action; Newtonsoft.Json writes UserId under the JSON key "externalId", not
 * "userId".
 */
using Newtonsoft.Json;

public class Activity
{
    [JsonProperty("externalId")]
    public string UserId { get; set; }

    [JsonProperty("action")]
    public string Action { get; set; }

    public Activity(string userId, string action)
    {
        UserId = userId;
        Action = action;
    }
}
