/*
 * Filter whose flags are stored as strings for XML and read through [XmlIgnore] bool properties;
 * XmlInclude lets VO_Reference_Filter instances serialize as this type.
 */
using System.Xml.Serialization;

[XmlInclude(typeof(VO_Reference_Filter))]
public class VO_Content_Filter : VO_Element_Filter
{
	public string isEnabled;
	public string isValidated;
	public string isArchived;
	public string comment;
	public SerializableDictionary<int, string> categoryId;
	public SerializableDictionary<int, string> marketId;
	public string hasFacingResource;

	[XmlIgnore]
	public bool? IsEnabled {
		// Each getter throws when its string is null or not true/false; setters store lowercase
		// text, and a null bool? stores an empty string.
		get { return bool.Parse(isEnabled); }
		set { isEnabled = value.ToString().ToLower(); }
	}

	[XmlIgnore]
	public bool IsValidated {
		get { return bool.Parse(isValidated); }
		set { isValidated = value.ToString().ToLower(); }
	}

	[XmlIgnore]
	public bool? IsArchived
	{
		get { return bool.Parse(isArchived); }
		set { isArchived = value.ToString().ToLower(); }
	}

	[XmlIgnore]
	public bool HasFacingResource
	{
		get { return bool.Parse(hasFacingResource); }
		set { hasFacingResource = value.ToString().ToLower(); }
	}
}
