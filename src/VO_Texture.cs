/// <summary>
/// Texture value object that adds no members to its VO_Content base.
/// </summary>
public class VO_Texture : VO_Content
{
	public VO_Texture():base()
	{
	}
}
