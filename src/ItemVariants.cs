/*
 * Reads an item's variant data from JSON: the item id, the variant lists, and default variant ids
 * for the laid, hanging and mannequin keys. The variant lists go through the ConcreteConverter
 * named on that property, which pairs the interface with VariantInfoLists.
 */
using Newtonsoft.Json;

public class ItemVariants : IItemVariants
{
  [JsonProperty(PropertyName = "itemId")]
  public string ItemId { get; private set; }

  [JsonProperty(PropertyName = "variants")]
  [JsonConverter(typeof(ConcreteConverter<IVariantInfoLists, VariantInfoLists>))]
  public IVariantInfoLists VariantInfoLists { get; private set; }

  [JsonProperty(PropertyName = "defaultVariantIds")]
  public DefaultVariantIds DefaultVariantIds { get; private set; }
}

/// <summary>
/// Holds one variant id per key, and a key missing from the JSON leaves its property null.
/// </summary>
public class DefaultVariantIds
{
  [JsonProperty(PropertyName = "laid")]
  public string Laid { get; private set; }
  [JsonProperty(PropertyName = "hanging")]
  public string Hanging { get; private set; }
  [JsonProperty(PropertyName = "mannequin")]
  public string Mannequin { get; private set; }
}
