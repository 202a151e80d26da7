/// <summary>
/// One turnover row: id, code, value text and quantity.
/// </summary>
public class VO_Turnover_Data_Row
{
	public int turnoverId;
	public string code;
	public string value;
	public int quantity;
	
	public VO_Turnover_Data_Row()
	{
	}
}
