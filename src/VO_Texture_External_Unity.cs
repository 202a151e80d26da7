/// <summary>
/// Holds a texture's relative path and URL as plain serializable fields.
/// </summary>
public class VO_Texture_External_Unity
{
	public string relativePath;
	public string url;

	public VO_Texture_External_Unity ()
	{
	}
}
