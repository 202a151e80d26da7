using System.Xml.Serialization;

[XmlInclude(typeof(VO_Element_Filter))]
public class VO_Search_Filter
{
    public SerializableDictionary<int, string> type;

	public string creatorEmail;

	public string createdAfter;

	public string createdBefore;

	public string modifierEmail;

	public string modifiedAfter;

	public string modifiedBefore;
	
	[XmlIgnore]
	public int CreatedAfter
	{
		get => int.Parse(createdAfter);
		set => createdAfter = value.ToString();
	}
	
	[XmlIgnore]
	public int CreatedBefore
	{
		get => int.Parse(createdBefore);
		set => createdBefore = value.ToString();
	}

	[XmlIgnore]
	public int ModifiedAfter
	{
		get => int.Parse(modifiedAfter);
		set => modifiedAfter = value.ToString();
	}

	[XmlIgnore]
	public int ModifiedBefore
	{
		get => int.Parse(modifiedBefore);
		set => modifiedBefore = value.ToString();
	}
}
