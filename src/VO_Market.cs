/// <summary>
/// Market element whose group name starts empty rather than null.
/// </summary>
public class VO_Market : VO_Element 
{
	public string groupName = string.Empty;
}
