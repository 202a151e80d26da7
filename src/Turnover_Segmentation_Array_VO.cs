/// <summary>
/// Holds a string-to-string segmentation map in a single serializable field.
/// </summary>
public class Turnover_Segmentation_Array_VO
{
	public SerializableDictionary<string, string> array;

	public Turnover_Segmentation_Array_VO ()
	{
	}
}
