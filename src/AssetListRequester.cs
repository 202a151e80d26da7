/*
 * Fetches an asset list by POSTing a serialized filter as UTF-8 JSON to the API's asset bundle
 * endpoint through the network layer at low priority. Request checks its arguments, builds the
 * body and headers, then passes OnAssetsAvailable to the network as the response handler. That
 * handler deserializes the response into a list and invokes the caller's callback even when the
 * request fails or parsing throws; in those cases it passes null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Zenject;

public class AssetListRequester : IAssetListRequester
{
	private readonly INetwork _network;
	private readonly API _api;
	private readonly IHttpHeadersFactory _httpHeadersFactory;
	private readonly ISerializer _serializer;

	private AssetListRequester(INetwork network, API api, IHttpHeadersFactory httpHeadersFactory,
		ISerializer serializer)
	{
		_network = network;
		_api = api;
		_httpHeadersFactory = httpHeadersFactory;
		_serializer = serializer;
	}

	public void Request(IAssetFilter filter, Action<List<IAsset>> onAssetsReceivedCallback)
	{
		if (onAssetsReceivedCallback == null)
		{
			throw new ArgumentNullException("onAssetsReceivedCallback");
		}

		if (filter == null)
		{
			throw new ArgumentNullException("filter");
		}

		// The body is built before sending, so a serialization failure reaches the caller as an
		// ArgumentException and no request is sent.
		_network.SendRequestAsync(_api.Url + "/model3ds/files/assetbundles",
			response => { OnAssetsAvailable(response, onAssetsReceivedCallback); }, Priority.LOW, MethodType.POST,
			FillRequestPost(filter), -1, GetAdditionalHeaders());
	}

	private byte[] FillRequestPost(IAssetFilter filter)
	{
		byte[] post;

		try
		{
			var request = _serializer.Serialize(filter, true, false);
			post = Encoding.UTF8.GetBytes(request);
		}
		catch (Exception ex)
		{
			throw new ArgumentException("Could not generate post data for AssetListRequester : " + ex.Message, ex);
		}

		return post;
	}

	private IHttpHeaders GetAdditionalHeaders()
	{
		return _httpHeadersFactory.Create(new Dictionary<string, List<string>>
		{
			{"Content-Type", new List<string> {"application/json"}}
		});
	}

	private void OnAssetsAvailable(IHttpResponse response, Action<List<IAsset>> onAssetListReceivedCallback)
	{
		List<IAsset> assets = null;
		if (response.StatusDone)
		{
			try
			{
				assets = JsonConvert.DeserializeObject<List<IAsset>>(response.Text,
					new ConcreteConverter<IAsset, Asset>());
			}
			catch (Exception ex)
			{
				Logger.LogError("Could not populate asset list : " + ex.Message);
			}
		}
		else
		{
			Logger.LogError("Error requesting : " + response.RequestURI + "\n");
		}

		// This call is reached on every path, so callers must handle a null list.
		onAssetListReceivedCallback(assets);
	}
}
