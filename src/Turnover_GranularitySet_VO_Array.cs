/// <summary>
/// Wraps a nested int-keyed dictionary of string values in one serializable field.
/// </summary>
public class Turnover_GranularitySet_VO_Array
{
	public SerializableDictionary<int, SerializableDictionary<int, string>> array; // array< GranualityId, array<period, data> >

	public Turnover_GranularitySet_VO_Array ()
	{
	}
}
