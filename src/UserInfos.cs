/*
 * Reads a user's id, email, names and settings from JSON, and Populate fills an existing instance.
 * The length unit lives in a private nested settings object. MeasureUnit logs an error and returns
 * null when that object was missing from the JSON.
 */
using Newtonsoft.Json;

public class UserInfos : IUserInfos
{
  [JsonProperty(PropertyName = "id")]
  public string Id { get; private set; }
  [JsonProperty(PropertyName = "email")]
  public string Email { get; private set; }
  [JsonProperty(PropertyName = "firstName")]
  public string Firstname { get; private set; }
  [JsonProperty(PropertyName = "lastName")]
  public string Lastname { get; private set; }
  [JsonProperty(PropertyName = "settings")]
  private Settings _settings;

  private class Settings
  {
    [JsonProperty(PropertyName = "unitOfLength")]
    public string MeasureUnit { get; private set; }
  }

  public string MeasureUnit
  {
    get
    {
      if (_settings == null)
      {
        Logger.LogError("UserInfos settings could not be deserialized! MeasureUnit is not available");
        return null;
      }
      // Can still be null when settings exist without a unitOfLength key.
      return _settings.MeasureUnit;
    }
  }

  public void Populate(string serializedSource) => JsonConvert.PopulateObject(serializedSource, this);
}
