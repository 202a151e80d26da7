/// <summary>
/// Static strings naming the 2D and 3D guideline type values.
/// </summary>
public class Guideline_Type
{
	public static string guideline2D = "Guideline_2D";
	public static string guideline3D = "Guideline_3D";
}
