/*
 * Reads a user's permission tree from JSON and reduces it to three yes-or-no answers. The nested
 * privilege objects are private and filled only by Populate. Each public property walks down them
 * with null checks and compares the result to true. A section missing from the JSON therefore
 * reads as false instead of throwing.
 */
using Newtonsoft.Json;

public class UserPrivileges : IUserPrivileges
{
  [JsonProperty(PropertyName = "guidelines")]
  private GuidelinesPrivileges _guidelinesPrivileges;

  [JsonProperty(PropertyName = "catalog")]
  private CatalogPrivileges _catalogPrivileges;

  public bool OthersGuidelinesWriteEnabled => _guidelinesPrivileges?.Guideline?.EditOthersGuidelines == true;

  private class GuidelinesPrivileges
  {
    [JsonProperty(PropertyName = "guideline")]
    public GuidelinePrivileges Guideline { get; private set; }

    internal class GuidelinePrivileges
    {
      [JsonProperty(PropertyName = "editOthersGuidelines")]
      public bool EditOthersGuidelines { get; private set; }
    }
  }

  /// <summary>
  /// Both flags come from the same "item" section under "catalog", and create and update are read
  /// independently.
  /// </summary>
  public bool ItemCompositeUpdateEnabled => _catalogPrivileges?.ItemRelatedPrivileges?.Update == true;
  public bool ItemCompositeCreationEnabled => _catalogPrivileges?.ItemRelatedPrivileges?.Create == true;

  private class CatalogPrivileges
  {
    [JsonProperty(PropertyName = "item")]
    public ItemPrivileges ItemRelatedPrivileges { get; private set; }

    internal class ItemPrivileges
    {
      [JsonProperty(PropertyName = "create")]
      public bool Create { get; private set; }
      [JsonProperty(PropertyName = "update")]
      public bool Update { get; private set; }
    }
  }

  public void Populate(string serializedSource) => JsonConvert.PopulateObject(serializedSource, this);
}
