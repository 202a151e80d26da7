/*
 * Sends an asynchronous request straight to the given URL and passes the raw response body to the
 * callback, without using the item id.
 */
using System;

public class CompositeSourceRequester : ICompositeSourceRequester
{
	private readonly INetwork _network;

	private CompositeSourceRequester(INetwork network)
	{
		this._network = network;
	}

	public void Request(string itemId, string itemCompositeUrl, Action<string> onSourceAvailable)
	{
		if (onSourceAvailable == null)
		{
			throw new ArgumentNullException("onSourceAvailable");
		}
		// Only the URL is validated, so itemId may be null or empty.
		if (string.IsNullOrEmpty(itemCompositeUrl))
		{
			throw new ArgumentNullException("itemCompositeUrl");
		}
		this._network.SendRequestAsync(itemCompositeUrl, delegate(IHttpResponse r)
		{
			onSourceAvailable(r.Text);
		});
	}
}
