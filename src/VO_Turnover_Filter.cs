/// <summary>
/// Turnover filter that adds no members to VO_Document_Filter.
/// </summary>
public class VO_Turnover_Filter : VO_Document_Filter
{
	public VO_Turnover_Filter ()
	{
	}
}
