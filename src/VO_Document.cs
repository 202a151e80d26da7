/*
 * Document content whose linked category ids are one comma-separated string; LinkedFolderIdList
 * splits it like MarketIdList, and LinkedBrandIdList always returns null.
 */
using System.Collections.Generic;
using System.Linq;

public abstract class VO_Document : VO_Content 
{
	public string linkedCategoryIdList;

	public List<string> LinkedFolderIdList 
	{ 
		get 
		{ 
			if ( !string.IsNullOrEmpty(linkedCategoryIdList) )
			{
				string[] splited = linkedCategoryIdList.Trim().Split(',');

				if ( splited.Length > 0 )
				{
					return splited.ToList();
				}
			}

			return null;
		}
	}

	public List<string> LinkedBrandIdList 
	{ 
		get 
		{ 
			return null;
		}
	}
}
