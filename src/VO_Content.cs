/*
 * Base for content elements, carrying enabled and archived flags, an image, and market and
 * category ids as comma-separated strings.
 */
using System.Collections.Generic;
using System.Linq;

public abstract class VO_Content : VO_Element
{
	public bool isEnabled;
	public bool isArchived;
	public VO_Content_Resource_Image image;
	public string marketIdList;
	public string categoryIdList;

	public bool IsEnabled { get { return isEnabled; } }
	public bool IsArchived { get { return isArchived; } }

	public List<string> MarketIdList 
	{ 
		get 
		{ 
			if ( !string.IsNullOrEmpty(marketIdList) )
			{
				// Only the whole string is trimmed, so "a, b" gives ["a", " b"]; null or empty
				// returns null.
				string[] splited = marketIdList.Trim().Split(',');

				if ( splited.Length > 0 )
				{
					return splited.ToList();
				}
			}

			return null;
		}
	}
	/// <summary>
	/// Returns categoryIdList raw, untrimmed and unsplit.
	/// </summary>
	public string FolderId { get { return categoryIdList; } }
}
