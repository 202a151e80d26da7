/// <summary>
/// Turnover document with integer date bounds, a data flag, int-keyed rows, info and unit.
/// </summary>
public class VO_Turnover : VO_Document
{
	public int dateBegin;
	public int dateEnd;
	public bool hasData;
	public SerializableDictionary<int, VO_Turnover_Data_Row> data;
	public string info;
	public string unit;
	
	public VO_Turnover():base()
	{
	}
}
