/*
 * Turns a V4 list answer into a VO_Element_Array by wrapping the root element's inner XML in
 * VO_Element_Array and array elements, then deserializing that.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine.UIElements;

public class VO_Element_Array
{
	public SerializableDictionary<int, VO_Element> array;

	// The elements of a V4 list answer (<?xml ...?><root><item key="0" type="VO_...">...</item>...</root>), or null when
	// the root holds nothing.
	public static VO_Element_Array FromListAnswer(string xml)
	{
		// With no resolver, LoadXml fetches no external DTDs or entities.
		XmlDocument document = new XmlDocument { XmlResolver = null };
		document.LoadXml(xml);
		// Node 1 is the root only when the XML declaration is node 0.
		string inner = document.ChildNodes[1].InnerXml;
		if (string.IsNullOrEmpty(inner))
		{
			return null;
		}

		StringWriter stringWriter = new StringWriter();
		XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
		xmlTextWriter.WriteStartElement("VO_Element_Array");
		xmlTextWriter.WriteStartElement("array");
		// Written unescaped, so each item element becomes a child of array, giving
		// <VO_Element_Array><array><item key="0" ...>...</item></array></VO_Element_Array>.
		xmlTextWriter.WriteRaw(inner);
		xmlTextWriter.WriteEndElement();
		xmlTextWriter.WriteEndElement();
		xmlTextWriter.Flush();
		return (VO_Element_Array)new XmlSerializer(typeof(VO_Element_Array)).Deserialize(new StringReader(stringWriter.ToString()));
	}
}
