/*
 * Mirrors a JSON state block: who created and who last updated something and when, plus the
 * enabled and archived flags, which are kept as raw strings rather than parsed booleans.
 */
using System;
using Newtonsoft.Json;

public class State
{
  [JsonProperty(PropertyName = "created")]
  public ModificationInfo CreationInfo { get; private set; }
  [JsonProperty(PropertyName = "updated")]
  public ModificationInfo UpdateInfo { get; private set; }
  [JsonProperty(PropertyName = "enabled")]
  public string IsEnabled { get; private set; }
  [JsonProperty(PropertyName = "archived")]
  public string IsArchived { get; private set; }

  public class ModificationInfo
  {
    [JsonProperty(PropertyName = "user")]
    public UserId User { get; private set; }
    /// <summary>
    /// Null when the JSON has no date. Guideline reads this to derive the last save time of its
    /// source file.
    /// </summary>
    [JsonProperty(PropertyName = "date")]
    public DateTime? Date { get; private set; }

    public class UserId
    {
      [JsonProperty(PropertyName = "id")]
      public string Id { get; private set; }
    }
  }
}
