/*
 * Holds only a model id read from the JSON "id" key.
 */
using Newtonsoft.Json;

public class Model3DInfos
{
  [JsonProperty(PropertyName = "id")]
  public string Id { get; private set; }
}
