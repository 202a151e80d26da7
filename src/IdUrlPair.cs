/*
 * Pairs an id with a url, both read from JSON keys.
 */
using Newtonsoft.Json;

public class IdUrlPair
{
  [JsonProperty(PropertyName = "id")]
  public string Id { get; private set; }
  [JsonProperty(PropertyName = "url")]
  public string Url { get; private set; }
}
