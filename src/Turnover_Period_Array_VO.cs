public class Turnover_Period_Array_VO
{
	public SerializableDictionary<int ,SerializableDictionary<int, double>> array; // array< GranualityId, array<period, data> >
	
	/// <summary>
	/// Like the granularity set, but it holds double values; array starts null.
	/// </summary>
	public Turnover_Period_Array_VO ()
	{
	}
}
