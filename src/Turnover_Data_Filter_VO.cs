/*
 * Filter value object that stores its dates as strings for XML and exposes them as doubles through
 * the XmlIgnore'd DateStart and DateEnd. Its copy constructor gives the copy separate
 * dictionaries, inner segmentation ones included.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// legacy Action Points data filter
/// </summary>
public class Turnover_Data_Filter_VO
{
	public string info;
	public string dateStart;
	public string dateEnd;
	public SerializableDictionary<int, string> referenceCode;
	public SerializableDictionary<int, string> granularity;
	public SerializableDictionary<string, SerializableDictionary<int, string>> segmentation;

	[XmlIgnore]
	public double DateStart
	{
		get {
			// Null or unparsable text leaves date at 0, so the getter returns 0 rather than
			// throwing.
			double date = 0;
			double.TryParse (dateStart, out date);
			return date;
		}
		set {
			dateStart = value.ToString ();
		}
	}

	[XmlIgnore]
	public double DateEnd
	{
		get {
			double date = 0;
			double.TryParse (dateEnd, out date);
			return date;
		}
		set {
			dateEnd = value.ToString ();
		}
	}

	public Turnover_Data_Filter_VO (Turnover_Data_Filter_VO filter)
	{
		info = filter.info;
		dateStart = filter.dateStart;
		dateEnd = filter.dateEnd;
		// The source and all three of its dictionaries must be non-null, or these copies throw.
		referenceCode = new SerializableDictionary<int, string>(filter.referenceCode);
		granularity = new SerializableDictionary<int, string>(filter.granularity);
		segmentation = new SerializableDictionary<string, SerializableDictionary<int, string>>(filter.segmentation);

        // The outer copy above still shares the source's inner dictionaries, so each entry is
        // replaced with its own copy.
        foreach ( KeyValuePair<string, SerializableDictionary<int, string>> entry in filter.segmentation )
        {
            segmentation [ entry.Key ] = new SerializableDictionary<int, string> ( entry.Value );
        }
	}

	public Turnover_Data_Filter_VO ()
	{
	}
}
