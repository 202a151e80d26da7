/*
 * Describes one file entry from JSON: its id, URL, type, dimensions and state.
 */
using Newtonsoft.Json;

public class FileDetails
{
  /// <summary>
  /// PopulateObject sets only the members whose keys appear in the JSON, and the others keep their
  /// current values.
  /// </summary>
  public void Populate(string serializedSource) => JsonConvert.PopulateObject(serializedSource, this);

  #region Properties

  [JsonProperty(PropertyName = "id")]
  public string Id { get; private set; }

  [JsonProperty(PropertyName = "fileURL")]
  public string Url { get; private set; }

  [JsonProperty(PropertyName = "type")]
  public string Type { get; private set; }

  [JsonProperty(PropertyName = "dimensions")]
  public Dimensions Dimensions { get; private set; }

  [JsonProperty(PropertyName = "state")]
  public State State { get; private set; }

  #endregion
}
