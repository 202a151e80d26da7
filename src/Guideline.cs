/*
 * Reads a guideline from JSON into private references to its campaign, markets, catalog and files,
 * and exposes them through derived properties. Only members tagged for JSON are read or written,
 * because the class opts in member by member. Each list property logs an error and returns null
 * when its source part was absent from the JSON. The file-based properties use the first file
 * whose type matches a fixed string. The thumbnail is built from the thumbnail file on first read
 * and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class Guideline : Element, IGuideline
{
  [UsedImplicitly]
  [JsonProperty(PropertyName = "idv4")]
  public int IdV4 { get; private set; }

  [JsonProperty(PropertyName = "campaign")]
  private IdUrlPair                  _campaign;
  [JsonProperty(PropertyName = "markets")]
  private List<IdUrlPair>            _markets;
  [JsonProperty(PropertyName = "catalog")]
  private Catalog                    _catalog;
  [JsonProperty(PropertyName = "files")]
  private List<FileDetails>          _files;
  
  private class Catalog
  {
    [JsonProperty(PropertyName = "brands")]
    public List<IdUrlPair> Brands { get; private set; }
    [JsonProperty(PropertyName = "itemFolders")]
    public List<IdUrlPair> Folders { get; private set; }
  }

  /// <summary>
  /// Cache for Thumbnail. It is not tagged for JSON, so Populate never touches it.
  /// </summary>
  ImageAsset _thumbnail;

  [UsedImplicitly]
  public void Populate(string serializedSource) => JsonConvert.PopulateObject(serializedSource, this);

  #region Properties

  [UsedImplicitly]
  [JsonProperty(PropertyName = "startDate")]
  public DateTime? StartDate { get; private set; }

  [UsedImplicitly]
  [JsonProperty(PropertyName = "endDate")]
  public DateTime? EndDate { get; private set; }

  [UsedImplicitly]
  [JsonProperty(PropertyName = "useCampaignDates")]
  public bool UseCampaignDates { get; private set; }

  /// <summary>
  /// Returns an empty string, not null, when the JSON has no campaign.
  /// </summary>
  public string CampaignId => _campaign == null ? string.Empty : _campaign.Id;

  public List<string> MarketIdList
  {
    get
    {
      if (_markets == null)
      {
        Logger.LogError("Guideline " + Id + " markets could not be deserialized! MarketIdList is null");
        return null;
      }
      // Keeps one entry per market, with null for a null market, so the count matches the JSON
      // array.
      return _markets.Select(market => market?.Id).ToList();
    }
  }

  public List<string> LinkedFolderIdList
  {
    get
    {
      if (_catalog == null)
      {
        Logger.LogError("Guideline " + Id + " catalog could not be deserialized! LinkedFolderIdList is null");
        return null;
      }

      var result = new List<string>();
      result.AddRange(_catalog.Folders.Select(subfolder => subfolder?.Id));
      return result;
    }
  }

  public List<string> LinkedBrandIdList
  {
    get
    {
      if (_catalog == null)
      {
        Logger.LogError("Guideline " + Id + " catalog could not be deserialized! LinkedBrandIdList is null");
        return null;
      }

      var result = new List<string>();
      result.AddRange(_catalog.Brands.Select(brand => brand?.Id).ToList());
      return result;
    }
  }

  /// <summary>
  /// Null when files are missing or none has the type "source"; only the first match counts.
  /// </summary>
  public string SourceUrl => _files?.FirstOrDefault(f => (f.Type == "source"))?.Url;

  public bool IsMigratedFromV4 => _files?.FirstOrDefault(f => f.Type == "sourcev4") is not null;

  public IImageAsset Thumbnail
  {
    get
    {
      if (_thumbnail != null)
        return _thumbnail;

      if (_files == null)
      {
        Logger.LogError("Guideline " + Id + " files could not be deserialized! Thumbnail is not available");
        return null;
      }

      // The file URL is passed as both the low- and the high-definition URL below.
      var thumbnailFile = _files.FirstOrDefault(f => (f.Type == "thumbnail"));
      if (thumbnailFile == null)
      {
        Logger.LogError("Guideline " + Id + " thumbnail file could not be deserialized! Thumbnail is not available");
        return null;
      }

      // A thumbnail file with an empty id or URL makes ImageAsset throw. The failure is logged and
      // nothing is cached, so the next read tries again.
      try
      {
        _thumbnail = new ImageAsset(thumbnailFile.Id, thumbnailFile.Url, thumbnailFile.Url);
      }
      catch (Exception e)
      {
        Logger.LogError("Guideline " + Id + " Thumbnail could not be created :\n" + e.Message);
        return null;
      }

      return _thumbnail;
    }
  }

  /// <summary>
  /// ToUniversalTime treats a date of unspecified kind as local time before converting it.
  /// </summary>
  public DateTime? SourceLastSaveDateUTC => _files?
    .FirstOrDefault(f => f.Type == "source")
    ?.State?
    .UpdateInfo?
    .Date?
    .ToUniversalTime();

  #endregion
}
