/*
 * Guideline document read by XmlSerializer, with its type and campaign id trimmed and its start
 * and end dates converted lazily from timestamp strings through DateUtils.TimestampToDateTime,
 * then cached.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

[XmlRoot("guideline_vo")]
public class Guideline_VO : VO_Document, IGuideline
{
	DateTime _startDate;
	DateTime _endDate;
	public string guidelineType;
	public string campaignId;
	public string startDate;
	public string endDate;

	public override string Type {
		get { return this.guidelineType?.Trim(); }
	}
	public string CampaignId {
		get { return this.campaignId?.Trim(); }
	}
	public DateTime? StartDate 
	{
		get
		{
			// Converts only while the cache holds default(DateTime); an unparsable string converts
			// timestamp 0, and a null string returns default(DateTime) rather than null.
			if (_startDate == default(DateTime) && startDate != null) 
			{
				double dbl;
				double.TryParse(startDate, out dbl);
				_startDate = DateUtils.TimestampToDateTime(dbl);
			}
			return _startDate;
		}
	}
	public DateTime? EndDate 
	{
		get
		{
			if (_endDate == default(DateTime) && endDate != null) 
			{
				double dbl;
				double.TryParse(endDate, out dbl);
				_endDate = DateUtils.TimestampToDateTime(dbl);
			}
			return _endDate;
		}
	}

	public bool UseCampaignDates => false;

	public string SourceUrl { get; }

	public bool IsMigratedFromV4 => false;
	public IImageAsset Thumbnail => image;
	public DateTime? SourceLastSaveDateUTC { get; set; }

	// V4 VOs are read by XmlSerializer, not by the cross-platform Populate
	public void Populate(string serializedSource)
	{
		throw new NotSupportedException();
	}
}
