/*
 * Looks up a composite's source by item id through the API, parses the XML reply into a
 * VO_Reference_CompositeObject3D and hands its trimmed xmlComposition to the callback.
 * OnSourceReceived calls the callback with null when the request failed or parsing threw.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class CompositeSourceRequesterV4 : ICompositeSourceRequester
{
	private readonly INetwork _network;

	private readonly string _apiUrl;

	private CompositeSourceRequesterV4(INetwork network, API api)
	{
		this._network = network;
		this._apiUrl = api.Url;
	}

	public void Request(string itemId, string itemCompositeUrl, Action<string> onSourceAvailable)
	{
		if (string.IsNullOrEmpty(itemId))
		{
			throw new ArgumentNullException("itemId");
		}
		if (onSourceAvailable == null)
		{
			throw new ArgumentNullException("onSourceAvailable");
		}
		// Item 42 yields {apiUrl}/data/content/get?parameters=<id>42</id>, and itemCompositeUrl is
		// ignored.
		this._network.SendRequestAsync(this._apiUrl + "/data/content/get?parameters=<id>" + itemId + "</id>", delegate(IHttpResponse r)
		{
			this.OnSourceReceived(r, onSourceAvailable);
		});
	}

	private void OnSourceReceived(IHttpResponse response, Action<string> onSourceAvailable)
	{
		string text = null;
		if (response.StatusDone)
		{
			try
			{
				using (StringReader textReader = new StringReader(response.Text))
				{
					// DTDs are prohibited and no resolver is set, so the parser loads no external
					// resources.
					XmlReaderSettings settings = new XmlReaderSettings
					{
						DtdProcessing = DtdProcessing.Prohibit,
						XmlResolver = null
					};
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(VO_Reference_CompositeObject3D));
					text = ((VO_Reference_CompositeObject3D)xmlSerializer.Deserialize(XmlReader.Create(textReader, settings))).xmlComposition.Trim();
				}
			}
			catch (Exception arg)
			{
				Logger.LogError("Could not retrieve composite source from response\n" + $"{arg}");
			}
		}
		else
		{
			Logger.LogError("Error while requesting composite source for item " + response.RequestURI);
		}
		// Every path reaches this call, so callers must handle a null source.
		onSourceAvailable(text);
	}
}
