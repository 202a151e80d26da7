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
			return this.name?.Trim();
		}
	}
	
	public DateTime StartDate { get; }
	public DateTime EndDate { get; }
}
