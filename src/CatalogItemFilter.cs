/*
 * Turns a category-to-values dictionary into a catalog search filter whose JsonProperty members
 * serialize to request keys such as "q", "code" and "folderId". The private constructor passes the
 * dictionary to ElementFilter and then maps each known category onto a member. Single-value
 * categories must hold exactly one value, and the boolean and request-type categories must also
 * parse. Page and per_page are written only for SEARCH requests through Json.NET's ShouldSerialize
 * convention. RequestAsset, RequestCompositeSource and the request type itself are kept out of the
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class CatalogItemFilter : ElementFilter, ICatalogItemFilter
{
    [JsonProperty(PropertyName = "id")]
    public IList<string> Ids { get; private set; }

    /// <summary>
    /// Get-only, so only the constructor can set it; the same holds for Sort and Order.
    /// </summary>
    [JsonProperty(PropertyName = "q")]
    public string Text { get; }

    [JsonProperty(PropertyName = "code")]
    public IList<string> Codes1 { get; private set; }

    [JsonProperty(PropertyName = "sort")]
    public string Sort { get; }

    [JsonProperty(PropertyName = "order")]
    public string Order { get; }

    [JsonProperty(PropertyName = "folderId")]
    public IList<string> FolderIds { get; private set; }

    [JsonProperty(PropertyName = "guidelineId")]
    public string GuidelineId { get; private set; }

    [JsonProperty(PropertyName = "composite3dId ")]
    public string Composite3dId { get; private set; }

    /// <summary>
    /// Defaults to page 1 with 50 items per page, and both can be changed after construction.
    /// </summary>
    [JsonProperty(PropertyName = "page")]
    public int Page { get; set; } = 1;
    /// <summary>
    /// Json.NET calls this before writing Page, so the key is left out unless the request type is
    /// SEARCH, including when no request type was given.
    /// </summary>
    public bool ShouldSerializePage() 
    {
        return ItemsRequestType == CatalogItemRequestType.SEARCH;
    }

    [JsonProperty(PropertyName = "per_page")]
    public int ItemsPerPage { get; set; } = 50;
    public bool ShouldSerializeItemsPerPage()
    {
        return ItemsRequestType == CatalogItemRequestType.SEARCH;
    }

    /// <summary>
    /// Null when the dictionary has no REQUEST_TYPE entry.
    /// </summary>
    [JsonIgnore]
    public CatalogItemRequestType? ItemsRequestType { get; }

    [JsonIgnore]
    public bool RequestAsset { get; }

    [JsonIgnore]
    public bool RequestCompositeSource { get; }

    /// <summary>
    /// A null or empty list for any category is skipped and leaves that member at its default, and
    /// categories with no case below are ignored.
    /// </summary>
    private CatalogItemFilter(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent) : base(filterContent)
    { 
        bool filterContentIsCorrect = true;
        foreach(var filterPair in filterContent) 
        {
            switch (filterPair.Key)
            {
                case ElementFilter.FilterCategory.ID:
                    if (filterPair.Value?.Any() == true)
                    { 
                        // Ids receives a new copy through ToList, whereas FolderIds and Codes1
                        // keep the caller's own list instance, so later changes to those lists
                        // show through.
                        Ids = filterPair.Value.ToList();
                    }
                    break;
                case ElementFilter.FilterCategory.SORT:
                    if (filterPair.Value?.Any() == true)
                    { 
                        // Single-value categories reject two or more values; for example SORT with
                        // "name" and "date" makes the filter invalid.
                        if (filterPair.Value.Count == 1)
                        {
                            Sort = filterPair.Value[0];
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.ORDER:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            Order = filterPair.Value[0];
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.FOLDER_IDS:
                    if (filterPair.Value?.Any() == true)
                    { 
                        FolderIds = filterPair.Value;
                    }
                    break;
                case ElementFilter.FilterCategory.CODE1:
                    if (filterPair.Value?.Any() == true)
                    { 
                        Codes1 = filterPair.Value;
                    }
                    break;
                case ElementFilter.FilterCategory.TEXT:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            Text = filterPair.Value[0];
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.REQUEST_ASSET:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            // bool.TryParse accepts "true" or "false" in any letter case, so text
                            // such as "yes" or "1" makes the filter invalid.
                            if (bool.TryParse(filterPair.Value[0], out bool asset))
                            {
                                RequestAsset = asset;
                            }
                            else
                            {
                                filterContentIsCorrect = false;
                            }
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.REQUEST_COMPOSITE_SOURCE:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            if (bool.TryParse(filterPair.Value[0], out bool compositeSrc))
                            {
                                RequestCompositeSource = compositeSrc;
                            }
                            else
                            {
                                filterContentIsCorrect = false;
                            }
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.REQUEST_TYPE:
                    if (filterPair.Value?.Any() == true)
                    {
                        if (filterPair.Value.Count == 1)
                        {
                            // Parsing is case-sensitive, so "search" fails where "SEARCH"
                            // succeeds, and Enum.TryParse also accepts numeric text.
                            if (Enum.TryParse<CatalogItemRequestType>(filterPair.Value[0], false, out var parsedRequestType))
                            {
                                ItemsRequestType = parsedRequestType;
                            }
                            else
                            {
                                filterContentIsCorrect = false;
                            }
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.GUIDELINE_ID:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            GuidelineId = filterPair.Value[0];
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
                case ElementFilter.FilterCategory.COMPOSITE3D_ID:
                    if (filterPair.Value?.Any() == true)
                    { 
                        if (filterPair.Value.Count == 1)
                        {
                            Composite3dId = filterPair.Value[0];
                        }
                        else
                        {
                            filterContentIsCorrect = false;
                        }
                    }
                    break;
            }
            
            // The check runs inside the loop, so the first invalid entry throws at once and any
            // later entries are never examined.
            if (!filterContentIsCorrect)
            {
                throw new ArgumentException("The current filter is not valid.");
            }
        }
    }
}
