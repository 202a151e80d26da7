using System;
using System.Xml.Serialization;

[XmlRoot("campaign_vo")]
public class Campaign_VO : ICampaign
{
	public string name;

	public string Name
	{
		get
		{
			// A null name gives a null Name. Otherwise leading and trailing whitespace is removed.
			return this.name?.Trim();
		}
	}
	
	public DateTime StartDate { get; }
	public DateTime EndDate { get; }

	// V4 VOs are read by XmlSerializer, not by the cross-platform Populate
	public void Populate(string serializedSource)
	{
		throw new NotSupportedException();
	}
}
