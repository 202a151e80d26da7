/*
 * Furniture filter adding type and code1 lists and 2D/3D representation flags as strings; the bool
 * properties throw on null or invalid text and store lowercase "true" or "false".
 */
using System.Xml.Serialization;

public class VO_Furniture_Filter : VO_Document_Filter 
{
	public SerializableDictionary<int, string> furnitureType;
	public string has2DRepresentation;
	public string has3DRepresentation;
	public SerializableDictionary<int, string> code1;

	[XmlIgnore]
	public bool Has2DRepresentation
	{
		get { return bool.Parse(has2DRepresentation); }
		set { has2DRepresentation = value.ToString().ToLower(); }
	}

	[XmlIgnore]
	public bool Has3DRepresentation
	{
		get { return bool.Parse(has3DRepresentation); }
		set { has3DRepresentation = value.ToString().ToLower(); }
	}
}
