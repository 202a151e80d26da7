/// <summary>
/// Static strings naming the opensell and module furniture types.
/// </summary>
public class VO_Furniture_Type
{
	public static string opensell = "opensell";
	public static string module = "module";
}
