/*
 * Holds the width, height and depth read from JSON, each wrapped in a nested Measurement whose
 * only value comes from the "mm" key.
 */
using Newtonsoft.Json;

public class Dimensions
{
  [JsonProperty(PropertyName = "width")]
  public Measurement Width { get; private set; }
  [JsonProperty(PropertyName = "height")]
  public Measurement Height { get; private set; }
  [JsonProperty(PropertyName = "depth")]
  public Measurement Depth { get; private set; }

  public class Measurement
  {
    [JsonProperty(PropertyName = "mm")]
    public float MM { get; private set; }
  }
}
