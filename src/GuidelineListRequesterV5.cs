/*
 * Fetches guidelines with a GET whose query string carries the filter, sending no body and no
 * extra headers. The JSON response is deserialized into a list, with every IGuideline built as a
 * Guideline by the converter, and the callback gets that list or null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using JetBrains.Annotations;

public class GuidelineListRequesterV5 : ElementListRequester<IGuideline, IGuidelineFilter>
{
	public GuidelineListRequesterV5(INetwork network, API api)
		: base(network, api)
	{
	}

	protected override string BuildRequestURI(IGuidelineFilter filter)
	{
		string endpoint = _api.Url + "/guidelines";
		// Tracks whether "?" has been used, so later parameters start with "&"; for folder 7 and
		// types a and b the URI ends in /guidelines?personalFolderId=7&type[]=a&type[]=b.
		bool firstQueryParam = true;
		// The filter must not be null, since its members are read directly.
		if (!string.IsNullOrEmpty(filter.FolderId))
		{
			endpoint += "?personalFolderId=" + filter.FolderId;
			firstQueryParam = false;
		}
		// A null or empty type list adds no parameters.
		if (filter.GuidelineTypes?.Any() == true)
		{
			foreach(string guidelineType in filter.GuidelineTypes)
            {
				endpoint += (firstQueryParam ? "?" : "&") + "type[]=" + guidelineType;
				firstQueryParam = false;
            }
		}
		return endpoint;
	}

	protected override MethodType GetMethodType()
	{
		return MethodType.GET;
	}

	protected override byte[] FillRequestPost(IGuidelineFilter filter)
	{
		return null;
	}

	[CanBeNull]
	protected override IHttpHeaders GetAdditionalHeaders()
	{
		return null;
	}

	protected override void OnElementsAvailable(IHttpResponse response, IGuidelineFilter filter, Action<List<IGuideline>, List<string>> onElementListReceivedCallback)
	{
		List<IGuideline> elementList = null;

		if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
		{
			try
			{
				elementList = JsonConvert.DeserializeObject<List<IGuideline>>(response.Text, new ConcreteConverter<IGuideline, Guideline>());
			}
			catch (Exception ex)
			{
				Logger.LogError("Could not populate guideline list : " + ex.Message);
			}
		}
		else
		{
			Logger.LogError("Error requesting : " + response.RequestURI + "\n");
		}
		// The second argument is always null.
		onElementListReceivedCallback(elementList, null);
	}
}
