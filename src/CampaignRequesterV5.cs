/*
 * Fetches a campaign by id from the guidelines endpoint and fills the ICampaign supplied at
 * construction from the response text. Request stores the callback and starts an asynchronous GET.
 * OnCampaignAvailable then populates that instance and passes it to the callback, or passes null
 * on failure.
 */
using System;

public class CampaignRequesterV5 : ICampaignRequester
{
	private CampaignRequesterV5(INetwork network, ICampaign campaign, API api)
	{
		this._network = network;
		this._campaign = campaign;
		this._api = api;
	}

	public void Request(string campaignId, Action<ICampaign> onCampaignReceived)
	{
		if (onCampaignReceived == null)
		{
			throw new ArgumentNullException("onCampaignReceived");
		}
		this._onCampaignReceived = onCampaignReceived;
		this._network.SendRequestAsync(this._api.Url + "/guidelines/campaigns/" + campaignId, new Action<IHttpResponse>(this.OnCampaignAvailable), Priority.HIGH, MethodType.GET, null, -1L, null);
	}

	private void OnCampaignAvailable(IHttpResponse response)
	{
		// Each successful response reuses this one instance, so every successful callback receives
		// the same object reference.
		ICampaign campaign = this._campaign;
		if (response.StatusDone)
		{
			try
			{
				this._campaign.Populate(response.Text);
			}
			catch (Exception ex)
			{
				Logger.LogError(string.Concat(new string[]
				{
					"Campaign deserialization failed: ",
					ex.Message,
					"\nSerialized content: ",
					response.Text
				}), null);
				campaign = null;
			}
		}
		else
		{
			Logger.LogError("Error requesting : " + response.RequestURI + "\n", null);
			campaign = null;
		}
		this._onCampaignReceived?.Invoke(campaign);
	}

	private readonly INetwork _network;

	private readonly API _api;

	private ICampaign _campaign;

	private Action<ICampaign> _onCampaignReceived;
}
