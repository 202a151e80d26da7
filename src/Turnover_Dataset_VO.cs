/*
 * Content value object holding a turnover data filter plus brand id and role maps.
 */
using System.Xml.Serialization;

/// <summary>
/// Asset in V4.
/// </summary>
public class Turnover_Dataset_VO : VO_Content 
{
	public Turnover_Data_Filter_VO filter;
    public SerializableDictionary<int, int> brandIdList;
    public SerializableDictionary<int, string> roles;
}
