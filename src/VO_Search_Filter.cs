/*
 * Carries search criteria as strings for XML serialization: types by index, creator and modifier
 * emails, and created and modified bounds. The four integer properties convert the bound strings
 * to and from int. XmlInclude lets VO_Element_Filter instances appear where this type is declared.
 */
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
	
	/// <summary>
	/// All four bounds behave alike: empty text reads 0, and non-numeric text makes int.Parse
	/// throw. Setting 1500 stores "1500".
	/// </summary>
	[XmlIgnore]
	public int CreatedAfter
	{
		get => string.IsNullOrEmpty(createdAfter) ? 0 : int.Parse(createdAfter);
		set => createdAfter = value.ToString();
	}
	
	[XmlIgnore]
	public int CreatedBefore
	{
		get => string.IsNullOrEmpty(createdBefore) ? 0 : int.Parse(createdBefore);
		set => createdBefore = value.ToString();
	}

	[XmlIgnore]
	public int ModifiedAfter
	{
		get => string.IsNullOrEmpty(modifiedAfter) ? 0 : int.Parse(modifiedAfter);
		set => modifiedAfter = value.ToString();
	}

	[XmlIgnore]
	public int ModifiedBefore
	{
		get => string.IsNullOrEmpty(modifiedBefore) ? 0 : int.Parse(modifiedBefore);
		set => modifiedBefore = value.ToString();
	}
}
