/*
 * Fetches guidelines by POSTing the filter to a search endpoint and hands the result to the base
 * class's callback. The filter becomes entry 0 of a search object, which is XML-serialized; its
 * root's inner XML is rewrapped in a search element, URL-escaped, and sent as the form field
 * parameters. The response text is parsed as an XML element array whose values are cast to
 * guidelines.
 */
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
		// FirstChild is the XML declaration the serializer writes, so its sibling is the root
		// element; only its inner XML is kept, dropping the root's own tag and attributes.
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

		// The list is null on a failed status, an empty body or any deserialization failure; the
		// second argument is always null.
		onElementListReceivedCallback(guidelineList, null);
	}

	private List<IGuideline> DeserializeGuidelineArray(string xmlString)
	{
		try
		{
			var deserializedObject = VO_Element_Array.FromListAnswer(xmlString);
			if (deserializedObject == null)
			{
				return null;
			}

			// A missing or empty array is logged and falls through to null, so callers cannot tell
			// it apart from a failure.
			if (deserializedObject.array != null && deserializedObject.array.Count > 0)
			{
				// A value that is not an IGuideline throws during the cast, which is caught below
				// and yields null.
				return deserializedObject.array.Values.Cast<IGuideline>().ToList();
			}

			Logger.LogError("Element array is empty\n");
		}
		catch (Exception ex)
		{
			Logger.LogError("Error while deserializing VO_Element_Array. Exception : " + ex + "\n");
		}

		return null;
	}
}
