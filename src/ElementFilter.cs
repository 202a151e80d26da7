/*
 * Turns a dictionary from category to string values into filter properties that are written under
 * JSON query keys. The protected constructor walks each entry. A list category is taken only when
 * it holds at least one value. The enabled and archived flags must each hold exactly one string
 * that bool.TryParse accepts. Categories this class does not handle are skipped, so a derived
 * filter's constructor, which runs after this one, reads its own keys from the same dictionary. A
 * bad flag entry throws ArgumentException as soon as it is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

[UsedImplicitly]
public class ElementFilter : IElementFilter
{
  /// <summary>
  /// The constructor below reads six of these keys and passes over the others unchanged.
  /// </summary>
  public enum FilterCategory
  {
    ID,
    TEXT,
    FOLDER_IDS,
    TYPES,
    GUIDELINE_TYPES,
    MARKET_IDS,
    CODE1,
    GUIDELINE_ID,
    COMPOSITE3D_ID,
    BRAND_IDS,
    ROOTFOLDER_IDS,
    IS_ENABLED,
    IS_ARCHIVED,
    REQUEST_ASSET,
    REQUEST_TYPE,
    REQUEST_COMPOSITE_SOURCE,
    MODEL3D_IDS,
    ORDER,
    SORT,
    RETRIEVE_COMPOSITES_ONLY,
    STATIC_VARIANT,
    STATIC_VARIANT_CHILD,
    FORCE_UPDATE,
  }

  [JsonProperty(PropertyName = "rootFolderId")]
  public IList<string> RootFolderIds { get; private set; }

  [JsonProperty(PropertyName = "brandId")]
  public IList<string> BrandIds { get; private set; }

  [JsonProperty(PropertyName = "type")]
  public IList<string> Types { get; private set; }

  [JsonProperty(PropertyName = "marketId")]
  public IList<string> MarketIds { get; private set; }

  /// <summary>
  /// Stays null unless an IS_ENABLED entry supplies a value, so an absent flag differs from an
  /// explicit false.
  /// </summary>
  [UsedImplicitly]
  [JsonProperty(PropertyName = "enabled")]
  public bool? IsEnabled { get; private set; }

  [UsedImplicitly]
  [JsonProperty(PropertyName = "archived")]
  public bool? IsArchived { get; private set; }

  protected ElementFilter(Dictionary<FilterCategory, List<string>> filterContent)
  {
    bool isFilterValid = true;
    foreach (KeyValuePair<FilterCategory, List<string>> filter in filterContent)
    {
      switch (filter.Key)
      {
        case FilterCategory.ROOTFOLDER_IDS:
          // A null or empty list leaves the property null rather than setting an empty list.
          if (filter.Value?.Any() == true)
            RootFolderIds = filter.Value;
          break;
        case FilterCategory.BRAND_IDS:
          if (filter.Value?.Any() == true)
            BrandIds = filter.Value;
          break;
        case FilterCategory.TYPES:
          if (filter.Value?.Any() == true)
            Types = filter.Value;
          break;
        case FilterCategory.MARKET_IDS:
          if (filter.Value?.Any() == true)
            MarketIds = filter.Value;
          break;
        case FilterCategory.IS_ENABLED:
          if (filter.Value?.Any() == true)
          {
            // This break leaves the switch, not the loop, and the check after the switch then
            // throws.
            if (filter.Value.Count != 1)
            {
              isFilterValid = false;
              break;
            }
            // bool.TryParse ignores case and surrounding whitespace, so " True " sets true, while
            // "yes" or "1" marks the filter invalid.
            if (bool.TryParse(filter.Value[0], out bool enabledValue))
              IsEnabled = enabledValue;
            else
              isFilterValid = false;
          }
          break;
        case FilterCategory.IS_ARCHIVED:
          if (filter.Value?.Any() == true)
          {
            if (filter.Value.Count != 1)
            {
              isFilterValid = false;
              break;
            }
            if (bool.TryParse(filter.Value[0], out bool archivedValue))
              IsArchived = archivedValue;
            else
              isFilterValid = false;
          }
          break;
      }

      // Checked inside the loop, so the first invalid entry throws before any later entry is read.
      if (!isFilterValid)
        throw new ArgumentException("The current filter is not valid.");
    }
  }
}
