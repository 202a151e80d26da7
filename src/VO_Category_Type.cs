/// <summary>
/// Static strings for the category type values: shared, folder, shared folder, brand and category.
/// </summary>
public class VO_Category_Type
{
	public static string shared = "categoryTypeShared";
	public static string folder = "categoryTypeFolder";
	public static string foldershared = "categoryTypeFolderShared";
	public static string brand = "categoryTypeBrand";
	public static string category = "categoryTypeCategory";
}
