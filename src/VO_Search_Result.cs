/*
 * XML root pairing a search with its result elements keyed by index.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot("vo_search_result")]
public class VO_Search_Result
{
	public VO_Search search;

	public SerializableDictionary<int, VO_Element> data;
}
