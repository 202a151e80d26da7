/// <summary>
/// Holds EUR, USD and VOLUME as private unit name constants.
/// </summary>
public class VO_Turnover_Unit
{
	private const string EUR = "EUR";
	private const string USD = "USD";
	private const string VOLUME = "VOLUME";

	public VO_Turnover_Unit()
	{
	}
}
