/*
 * Adds a guideline id, a 3D composite id and a folder request type to the base filter, reading
 * them from the same category dictionary. The base constructor runs first and throws on bad base
 * entries. This constructor then reads its three categories, and each one must hold exactly one
 * value when present. Unlike the base, it checks validity only after the loop, so every entry is
 * read before it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

public class FolderItemFilter : ElementFilter, IFolderItemFilter
{
  [UsedImplicitly]
  [JsonProperty(PropertyName = "guidelineId")]
  public string GuidelineId { get; private set; }

  [UsedImplicitly]
  [JsonProperty(PropertyName = "composite3dId ")]
  public string Composite3dId { get; private set; }

  /// <summary>
  /// Not written to JSON, and left null unless a REQUEST_TYPE entry parses.
  /// </summary>
  [JsonIgnore]
  public FolderItemRequestType? FoldersRequestType { get; }

  FolderItemFilter(Dictionary<FilterCategory, List<string>> filterContent) : base(filterContent)
  {
    bool isFilterValid = true;
    foreach (KeyValuePair<FilterCategory, List<string>> filter in filterContent)
    {
      switch (filter.Key)
      {
        case FilterCategory.GUIDELINE_ID:
          if (filter.Value?.Any() == true)
          {
            if (filter.Value.Count != 1)
            {
              isFilterValid = false;
              break;
            }
            GuidelineId = filter.Value[0];
          }
          break;
        case FilterCategory.COMPOSITE3D_ID:
          if (filter.Value?.Any() == true)
          {
            if (filter.Value.Count != 1)
            {
              isFilterValid = false;
              break;
            }
            Composite3dId = filter.Value[0];
          }
          break;
        case FilterCategory.REQUEST_TYPE:
          if (filter.Value?.Any() == true)
          {
            if (filter.Value.Count != 1)
            {
              isFilterValid = false;
              break;
            }
            // Matching is case-sensitive because ignoreCase is false, and Enum.TryParse also
            // accepts numeric strings.
            if (Enum.TryParse(filter.Value[0], false, out FolderItemRequestType requestType))
              FoldersRequestType = requestType;
            else
              isFilterValid = false;
          }
          break;
      }
    }

    if (!isFilterValid)
      throw new ArgumentException("The current filter is not valid.");
  }
}
