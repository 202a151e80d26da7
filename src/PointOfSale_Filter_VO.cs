/// <summary>
/// Content filter for points of sale: index-keyed cluster ids plus text criteria that each start as
/// an empty string rather than null.
/// </summary>
public class PointOfSale_Filter_VO : VO_Content_Filter 
{
	public SerializableDictionary<int, int> pointOfSaleClusterId;
	public string code = string.Empty;
	public string address = string.Empty;
	public string network = string.Empty;
	public string distribution = string.Empty;
	public string concept = string.Empty;
	public string customField1 = string.Empty;
	public string customField2 = string.Empty;
}
