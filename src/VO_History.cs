/// <summary>
/// Element recording an integer date and an endpoint string.
/// </summary>
public class VO_History : VO_Element 
{
	public int date;
	public string endpoint;
}
