/*
 * Filter with index-keyed id and name criteria.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[XmlInclude(typeof(VO_Content_Filter))]
public class VO_Element_Filter : VO_Search_Filter 
{
	public SerializableDictionary<int, string> id;
	public SerializableDictionary<int, string> name;

	[XmlIgnore]
	public IList<string> Ids 
	{
		get
		{
			// Returns a read-only copy of the ids, or null when id is null.
			var idsAsIList = id?.Values.ToList();

			return idsAsIList?.AsReadOnly();
		}
		protected set
		{
			// Rebuilt keyed 0..n-1 in list order; null gives an empty dictionary.
			id = new SerializableDictionary<int, string>();
			if (value != null)
			{
				for (var i = 0; i < value.Count; i++)
				{
					id.Add(i, value[i]);
				}
			}
		}
	}
}
