/*
 * Builds a map from locale code to the URIs of that locale's files, taken from a serialized list.
 * Zenject supplies the serializer through Init, which must have run before Populate is called.
 * Populate deserializes the list and logs and skips each entry that lacks a locale or an
 * application file. For every other entry it stores "application" and, when present, "instance"
 * under the locale.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Zenject;

public class Locales : ILocales
{
  public class LocaleInfo : ILocaleInfo
  {
    [JsonProperty(PropertyName = "locale")]
    public string Locale { get; private set; }
    [JsonProperty(PropertyName = "applicationFile")]
    public string ApplicationFile { get; private set; }
    [JsonProperty(PropertyName = "instanceFile")]
    public string InstanceFile { get; private set; }
  }

  public Dictionary<string, Dictionary<string, string>> Dictionary { get; private set; } =
    new Dictionary<string, Dictionary<string, string>>();

  private List<ILocaleInfo> _localeInfos;

  private ISerializer _serializer;

  [Inject]
  [UsedImplicitly]
  void Init(ISerializer serializer)
  {
    _serializer = serializer;
  }

  public void Populate(string serializedSource)
  {
    _localeInfos = _serializer.DeserializeList<ILocaleInfo, LocaleInfo>(serializedSource);

    foreach (ILocaleInfo localeInfo in _localeInfos)
    {
      if (string.IsNullOrEmpty(localeInfo.Locale))
      {
        Logger.LogError("Locale is null or empty");
        continue;
      }

      if (string.IsNullOrEmpty(localeInfo.ApplicationFile))
      {
        Logger.LogError("Application uri is null or empty for locale " + localeInfo.Locale);
        continue;
      }

      var uris = new Dictionary<string, string>
        { { "application", localeInfo.ApplicationFile } };
      if (!string.IsNullOrEmpty(localeInfo.InstanceFile))
        uris.Add("instance", localeInfo.InstanceFile);

      // Add throws when the locale is already present, so a duplicate in the list, or a second
      // Populate call, fails at that entry.
      Dictionary.Add(localeInfo.Locale, uris);
    }
  }
}
