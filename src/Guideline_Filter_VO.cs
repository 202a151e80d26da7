/*
 * Guideline search filter whose criteria live in public string and index-keyed dictionary fields
 * for XML, while [XmlIgnore] properties convert them to and from bools and lists. The public
 * constructor walks a category-to-values map and applies each category it recognizes through those
 * same properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class Guideline_Filter_VO : VO_Document_Filter, IGuidelineFilter, IElementFilter
{
	public SerializableDictionary<int, int> parentId;
	public SerializableDictionary<int, string> guidelineType;
	public SerializableDictionary<int, string> season;
	public SerializableDictionary<int, int> year;
	public string isModel;
	public string isUnsorted;
	public SerializableDictionary<int, int> furnitureId;

	[XmlIgnore]
	public bool IsModel
	{
		// bool.Parse accepts true or false in any case and throws when isModel is null or holds
		// anything else.
		get { return bool.Parse(isModel); }
		set { isModel = value.ToString().ToLower(); }
	}

	[XmlIgnore]
	public bool IsUnsorted
	{
		get { return bool.Parse(isUnsorted); }
		// Stores bool.ToString() unchanged, so "True" or "False"; the getter's bool.Parse reads
		// either.
		set { isUnsorted = value.ToString(); }
	}

	/// <summary>
	/// RootFolderIds, BrandIds and MarketIds are get-only and assigned by no constructor here, so
	/// they read as null.
	/// </summary>
	[XmlIgnore]
	public IList<string> RootFolderIds { get; }

	[XmlIgnore]
	public IList<string> BrandIds { get; }

	[XmlIgnore]
	public IList<string> Types
	{
		get
		{
			return type?.Values.ToList().AsReadOnly();
		}
		// Replaces the inherited type dictionary: ["a","b"] becomes {0:"a",1:"b"}, and null gives
		// an empty dictionary rather than null.
		set
		{
			type = new SerializableDictionary<int, string>();
			if (value != null)
			{
				for (var i = 0; i < value.Count; i++)
				{
					type.Add(i, value[i]);
				}
			}
		}
	}

	[XmlIgnore]
	public IList<string> MarketIds { get; }

	[XmlIgnore]
	public string FolderId
	{
		get { return categoryId[0]; }
		set
		{
			// Null or empty input leaves categoryId as it was; any other value replaces the whole
			// dictionary with that single id.
			if (!string.IsNullOrEmpty(value))
			{
				categoryId = new SerializableDictionary<int, string> { { 0, value } };
			}
		}
	}

	[XmlIgnore]
	public IList<string> GuidelineTypes 
	{
		get
		{
			return guidelineType?.Values.ToList().AsReadOnly();
		}
		set
		{
			guidelineType = new SerializableDictionary<int, string>();
			if (value != null)
			{
				for (var i = 0; i < value.Count; i++)
				{
					guidelineType.Add(i, value[i]);
				}
			}
		}
	}	

	public Guideline_Filter_VO(
		Dictionary<ElementFilter.FilterCategory, List<string>> filterContent = null)
        {
		creatorEmail = null;

		if (filterContent != null)
		{
			foreach (var filter in filterContent)
			{
				// Categories without a case below are ignored, and null or empty value lists leave
				// their criterion unset.
				switch (filter.Key)
				{
					case ElementFilter.FilterCategory.FOLDER_IDS:
						// Applied only for exactly one non-empty id, since FolderId holds a single
						// id; longer lists are dropped.
						if (filter.Value?.Any() == true && filter.Value.Count == 1 && !string.IsNullOrEmpty(filter.Value[0]))
						{
							FolderId = filter.Value[0];
						}
						break;
					case ElementFilter.FilterCategory.TYPES:
						if (filter.Value?.Any() == true)
						{
							Types = filter.Value;
						}
						break;
					case ElementFilter.FilterCategory.GUIDELINE_TYPES:
						if (filter.Value?.Any() == true)
						{
							GuidelineTypes = filter.Value;
						}
						break;
					case ElementFilter.FilterCategory.IS_ENABLED:
						// Needs exactly one value: ["True"] stores "true", while an unparsable
						// value such as "yes" leaves IsEnabled unset.
						if (filter.Value?.Any() == true && filter.Value.Count <= 1)
						{
							if (bool.TryParse(filter.Value[0], out var parsedIsEnabled))
							{
								IsEnabled = parsedIsEnabled;
							}							
						}
						break;
					case ElementFilter.FilterCategory.IS_ARCHIVED:
						if (filter.Value?.Any() == true && filter.Value.Count <= 1)
						{
							if (bool.TryParse(filter.Value[0], out var parsedIsArchived))
							{
								IsArchived = parsedIsArchived;
							}							
						}
						break;
					
				}
			}
		}
	}

	private Guideline_Filter_VO()
	{
	}
}
