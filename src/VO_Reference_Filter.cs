/*
 * Turns a dictionary of filter categories and string lists into a reference query that can be XML
 * serialized. List criteria are copied into index-keyed dictionaries, and boolean and enum
 * criteria are parsed from single strings. The constructor skips any category whose list is null
 * or empty, leaving that criterion at its default. Folder, root folder and brand IDs are merged
 * into one folder list. The same type serves as both the catalog and the folder item filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

public class VO_Reference_Filter : VO_Content_Filter, ICatalogItemFilter, IFolderItemFilter
{
    public SerializableDictionary<int, string> code1;
    public string fullText;
    public string codeFamily;
    public string groupByCodeFamily;

    /// <summary>
    /// With a null dictionary, FolderIds is never assigned here and every criterion keeps its
    /// default.
    /// </summary>
    public VO_Reference_Filter(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent = null)
    {
        if (filterContent != null)
        {
            // Gathers FOLDER_IDS, ROOTFOLDER_IDS and BRAND_IDS in the dictionary's enumeration
            // order, keeping duplicates. If folders [a] come before brands [b, c], the result is
            // [a, b, c].
            List<string> mixedFolderIds = new List<string>();
            foreach (KeyValuePair<ElementFilter.FilterCategory, List<string>> filter in filterContent)
            {
                switch (filter.Key)
                {
                    case ElementFilter.FilterCategory.ID :
                        if (filter.Value?.Any() ?? false)
                        {
                            Ids = filter.Value;
                        }
                        break;
                    case ElementFilter.FilterCategory.TEXT :
                        if (filter.Value?.Any() ?? false)
                        {
                            // Only the first string becomes the full text; later entries are
                            // ignored.
                            Text = filter.Value[0];
                        }
                        break;
                    case ElementFilter.FilterCategory.FOLDER_IDS :
                        if (filter.Value?.Any() ?? false)
                        {
                            mixedFolderIds.AddRange(filter.Value);
                        }
                        break;
                    case ElementFilter.FilterCategory.ROOTFOLDER_IDS :
                        if (filter.Value?.Any() ?? false)
                        {
                            mixedFolderIds.AddRange(filter.Value);
                        }
                        break;
                    case ElementFilter.FilterCategory.BRAND_IDS :
                        if (filter.Value?.Any() ?? false)
                        {
                            mixedFolderIds.AddRange(filter.Value);
                        }
                        break;
                    case ElementFilter.FilterCategory.TYPES :
                        if (filter.Value?.Any() ?? false)
                        {
                            Types = filter.Value;
                        }
                        break;
                    case ElementFilter.FilterCategory.MARKET_IDS :
                        if (filter.Value?.Any() ?? false)
                        {
                            MarketIds = filter.Value;
                        }
                        break;
                    case ElementFilter.FilterCategory.CODE1 :
                        if (filter.Value?.Any() ?? false)
                        {
                            Codes1 = filter.Value;
                        }
                        break;
                    case ElementFilter.FilterCategory.IS_ENABLED :
                        // Needs exactly one value that bool.TryParse accepts, case-insensitively:
                        // ["True"] sets true, while ["true","false"] or ["yes"] leaves IsEnabled
                        // unchanged.
                        if ((filter.Value?.Any() ?? false) && filter.Value.Count <= 1 && bool.TryParse(filter.Value[0], out bool enabled))
                        {
                            IsEnabled = enabled;
                        }
                        break;
                    case ElementFilter.FilterCategory.IS_ARCHIVED :
                        if ((filter.Value?.Any() ?? false) && filter.Value.Count <= 1 && bool.TryParse(filter.Value[0], out bool archived))
                        {
                            IsArchived = archived;
                        }
                        break;
                    case ElementFilter.FilterCategory.REQUEST_TYPE :
                        if ((filter.Value?.Any() ?? false) && filter.Value.Count <= 1)
                        {
                            // Case-sensitive, and the folder enum is tried first. A name both
                            // enums share, or any numeric string (which Enum.TryParse accepts),
                            // becomes FoldersRequestType and leaves ItemsRequestType null.
                            if (Enum.TryParse(filter.Value[0], false, out FolderItemRequestType requestType))
                            {
                                FoldersRequestType = requestType;
                            }
                            else if (Enum.TryParse(filter.Value[0], false, out CatalogItemRequestType itemRequestType))
                            {
                                ItemsRequestType = itemRequestType;
                            }
                        }
                        break;
                    case ElementFilter.FilterCategory.REQUEST_ASSET :
                        if ((filter.Value?.Any() ?? false) && filter.Value.Count <= 1 && bool.TryParse(filter.Value[0], out bool requestAsset))
                        {
                            RequestAsset = requestAsset;
                        }
                        break;
                }
            }

            // Assigned after the loop even when no folder category matched, which leaves
            // categoryId an empty dictionary rather than null.
            FolderIds = mixedFolderIds;
        }
    }

    private VO_Reference_Filter() { }

    [XmlIgnore]
    public bool GroupByCodeFamily
    {
        // Stored as lowercase "true" or "false"; missing or unparsable text reads as false.
        get => bool.TryParse(groupByCodeFamily, out bool group) && group;
        set => groupByCodeFamily = value.ToString().ToLower();
    }
    
    [XmlIgnore]
    public bool RequestCompositeSource { get; }

    [XmlIgnore]
    public IList<string> FolderIds
    {
        // Returns a read-only copy of the values, so changes must go through the setter; null
        // while categoryId is unset.
        get => categoryId?.Values.ToList().AsReadOnly();
        set
        {
            // Replaces the dictionary and keys each ID by its position: [x, y] stores {0: x, 1:
            // y}. A null list leaves it empty.
            categoryId = new SerializableDictionary<int, string>();
            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    categoryId.Add(i, value[i]);
                }
            }
        }
    }

    [XmlIgnore]
    public IList<string> RootFolderIds { get; }

    [XmlIgnore]
    public IList<string> BrandIds { get; }

    /// <summary>
    /// Types and MarketIds use the same copy-out reads and index-keyed replacement as FolderIds,
    /// over the type and marketId dictionaries.
    /// </summary>
    [XmlIgnore]
    public IList<string> Types
    {
        get => type?.Values.ToList().AsReadOnly();
        set
        {
            type = new SerializableDictionary<int, string>();
            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    type.Add(i, value[i]);
                }
            }
        }
    }

    [XmlIgnore]
    public IList<string> MarketIds
    {
        get => marketId?.Values.ToList().AsReadOnly();
        set
        {
            marketId = new SerializableDictionary<int, string>();
            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    marketId.Add(i, value[i]);
                }
            }
        }
    }


    [XmlIgnore]
    public string Sort { get; }

    [XmlIgnore]
    public string Order { get; }

    [XmlIgnore]
    public string GuidelineId { get; }

    [XmlIgnore]
    public string Composite3dId { get; }

    [XmlIgnore]
    public int Page { get; set; }

    [XmlIgnore]
    public int ItemsPerPage { get; set; }

    [XmlIgnore]
    public IList<string> Codes1
    {
        // Backed by the serialized code1 field; only the constructor's CODE1 case sets it.
        get => code1?.Values.ToList().AsReadOnly();
        private set
        {
            code1 = new SerializableDictionary<int, string>();
            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    code1.Add(i, value[i]);
                }
            }
        }
    }

    [XmlIgnore]
    public string Text
    {
        get => fullText;
        set => fullText = value;
    }

    /// <summary>
    /// Null unless REQUEST_TYPE held one name that FolderItemRequestType rejected and
    /// CatalogItemRequestType accepted.
    /// </summary>
    [XmlIgnore]
    public CatalogItemRequestType? ItemsRequestType { get; }

    [XmlIgnore]
    public FolderItemRequestType? FoldersRequestType { get; }

    [XmlIgnore]
    public bool RequestAsset { get; }
}
