/// <summary>
/// Point-of-sale content with no members beyond VO_Content.
/// </summary>
public class PointOfSale_VO : VO_Content 
{

}
