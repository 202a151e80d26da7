/// <summary>
/// Period with integer start and end dates.
/// </summary>
public class VO_Period
{
	public int dateStart;
	public int dateEnd;
}
