/// <summary>
/// Static strings naming accessory behaviours; VO_Furniture compares glorifier against its
/// Behaviour.
/// </summary>
public class VO_Accessory_Behaviour
{
	public static string item = "item";
	public static string glorifier = "glorifier";
	public static string box = "box";
}
