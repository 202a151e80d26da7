using System.Xml.Serialization;

/// <summary>
/// v3/datasets/turnovers & content paths in v4 filter
/// </summary>
public class Turnover_Dataset_Filter_VO : VO_Content_Filter
{
	public string sharesBrandWithUser;
	public SerializableDictionary<int, int> brandId;
	public SerializableDictionary<int, string> roles;

	/// <summary>
	/// Leaves sharesBrandWithUser, brandId and roles null; callers must assign them.
	/// </summary>
	public Turnover_Dataset_Filter_VO() : base()
	{
	}
}
