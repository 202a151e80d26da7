/*
 * A folder element read from JSON. ParentId takes the parent reference's id, falls back to the
 * brand's id when there is no parent, and is null when both are absent.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

public class FolderItem : Element, IFolderItem
{
  [JsonProperty(PropertyName = "parent")]
  private IdUrlPair                  _parent;
  [JsonProperty(PropertyName = "brand")]
  private IdUrlPair                  _brand;

  [UsedImplicitly]
  public string ParentId => _parent == null ? _brand?.Id : _parent.Id;

  [UsedImplicitly]
  [JsonProperty(PropertyName = "color")]
  public string Color { get; private set; }
}
