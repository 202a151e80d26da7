/*
 * A quantity with a unit string that starts empty rather than null.
 */
using System.Xml.Serialization;

public class VO_SimpleUnitQuantity
{
	public float quantity;
	public string unit = string.Empty;
}
