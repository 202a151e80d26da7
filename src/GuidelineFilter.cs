/*
 * Adds a single folder id and a list of guideline types to the base filter, and neither is written
 * to JSON. A FOLDER_IDS entry must hold exactly one id, or the constructor throws
 * ArgumentException at that entry. GUIDELINE_TYPES is taken only when it has at least one value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

public class GuidelineFilter : ElementFilter, IGuidelineFilter
{
  [UsedImplicitly]
  [JsonIgnore]
  public string FolderId { get; }

  [UsedImplicitly]
  [JsonIgnore]
  public IList<string> GuidelineTypes { get; }

  protected GuidelineFilter(Dictionary<FilterCategory, List<string>> filterContent) : base(filterContent)
  {
    bool isFilterValid = true;
    foreach (KeyValuePair<FilterCategory, List<string>> filter in filterContent)
    {
      switch (filter.Key)
      {
        case FilterCategory.FOLDER_IDS:
          if (filter.Value.Count != 1)
          {
            isFilterValid = false;
            break;
          }
          FolderId = filterContent[FilterCategory.FOLDER_IDS][0];
          break;
        case FilterCategory.GUIDELINE_TYPES:
          if (filter.Value?.Count > 0)
            GuidelineTypes = filter.Value;
          break;
      }

      if (!isFilterValid)
        throw new ArgumentException("The current filter is not valid.");
    }
  }
}
