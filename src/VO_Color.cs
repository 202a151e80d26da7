/// <summary>
/// Content element carrying a color as an unparsed string value.
/// </summary>
public class VO_Color : VO_Content 
{
	public string value;
}
