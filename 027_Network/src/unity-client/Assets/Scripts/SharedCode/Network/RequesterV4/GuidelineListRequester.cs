using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using JetBrains.Annotations;
using UnityEngine;
using Newtonsoft.Json;

public class GuidelineListRequesterV4 : ElementListRequester<IGuideline, IGuidelineFilter>
{
	public GuidelineListRequesterV4(INetwork network, API api)
		: base(network, api)
	{
	}

	protected override string BuildRequestURI(IGuidelineFilter filter)
	{
		return _api.Url + "/data/search/getlist";
	}

	protected override MethodType GetMethodType()
	{
		return MethodType.POST;
	}

	protected override byte[] FillRequestPost(IGuidelineFilter filter)
	{
		var VO_Search = new VO_Search
		{
			// Post a Filter with index 0 
			filter = new SerializableDictionary<int, VO_Search_Filter>
			{
				{0, filter as VO_Search_Filter}
			}
		};

		var xmlStream = new StringWriter();
		var serializer = new XmlSerializer(typeof(VO_Search));
		serializer.Serialize(xmlStream, VO_Search); 

		var xmlVO = new XmlDocument();
		xmlVO.LoadXml(xmlStream.ToString());
		var node = xmlVO.FirstChild.NextSibling;
		var data = "parameters=" + WWW.EscapeURL("<search type=\"VO_Search\">" + node.InnerXml + "</search>", Encoding.UTF8);
		return Encoding.UTF8.GetBytes(data);
	}

	[CanBeNull]
	protected override IHttpHeaders GetAdditionalHeaders()
	{
		return null;
	}

	protected override void OnElementsAvailable(IHttpResponse response, IGuidelineFilter filter, Action<List<IGuideline>, List<string>> onElementListReceivedCallback)
	{
		List<IGuideline> guidelineList = null;
		if (response.StatusDone)
		{
			if (!string.IsNullOrEmpty(response.Text))
			{
				guidelineList = DeserializeGuidelineArray(response.Text);
			}
		}
		else
		{
			Logger.LogError("Error requesting : " + response.RequestURI + "\n");
		}

		onElementListReceivedCallback(guidelineList, null);
	}

	private List<IGuideline> DeserializeGuidelineArray(string xmlString)
	{
		try
		{
			var parsedDoc = new XmlDocument();
			parsedDoc.XmlResolver = null;
			parsedDoc.LoadXml(xmlString);

			var inner = parsedDoc.ChildNodes[1].InnerXml;

			if (!string.IsNullOrEmpty(inner))
			{
				var sw = new StringWriter();
				var xw = new XmlTextWriter(sw);
				xw.WriteStartElement(typeof(VO_Element_Array).Name);
				xw.WriteStartElement("array");
				xw.WriteRaw(inner);
				xw.WriteEndElement();
				xw.WriteEndElement();
				xw.Flush();

				var reader = new StringReader(sw.ToString());
				var deserializer = new XmlSerializer(typeof(VO_Element_Array));
				try
				{
					var deserializedObject = (VO_Element_Array)deserializer.Deserialize(reader);

					if (deserializedObject?.array != null && deserializedObject.array.Count > 0)
					{
						var array = new VO_Element[deserializedObject.array.Count];
						deserializedObject.array.Values.CopyTo(array, 0);
						return array.Cast<IGuideline>().ToList();
					}

					Logger.LogError("Element array is empty\n");
				}
				catch (Exception ex)
				{
					Logger.LogError("Error while deserializing VO_Element_Array. Exception : " + ex + "\n");
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogError("ParseVoElementArray exception : " + ex + "\n");
		}

		return null;
	}
}
