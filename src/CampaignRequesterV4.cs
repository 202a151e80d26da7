/*
 * Fetches a campaign by id as XML and deserializes it into Campaign_VO. Request stores the
 * callback and starts an asynchronous GET. OnCampaignAvailable handles the response and always
 * invokes the stored callback, passing null when the request or deserialization fails.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class CampaignRequesterV4 : ICampaignRequester
{
	private CampaignRequesterV4(INetwork network, API api)
	{
		this._network = network;
		this._api = api;
	}

	public void Request(string campaignId, Action<ICampaign> onCampaignReceivedCallback)
	{
		if (onCampaignReceivedCallback == null)
		{
			throw new ArgumentNullException("onCampaignReceivedCallback");
		}
		// Kept in a field, so calling Request again before the first response arrives sends both
		// responses to the newer callback.
		this._onCampaignReceivedCallback = onCampaignReceivedCallback;
		this._network.SendRequestAsync(this._api.Url + "/data/campaign/get?parameters=<id>" + campaignId + "</id>", new Action<IHttpResponse>(this.OnCampaignAvailable), Priority.HIGH, MethodType.GET, null, -1L, null);
	}

	protected void OnCampaignAvailable(IHttpResponse response)
	{
		Campaign_VO campaign_VO = null;
		if (response.StatusDone)
		{
			try
			{
				Logger.Log("OnCampaignAvailable  text: " + response.Text + "\n", Logger.DebugMask.All);
				XmlTextReader reader = new XmlTextReader(new StringReader(response.Text));
				// Stops the parser from resolving external DTDs or entities referenced in the
				// response text.
				reader.XmlResolver = null;
				campaign_VO = (Campaign_VO)new XmlSerializer(typeof(Campaign_VO)).Deserialize(reader);
			}
			catch (Exception ex)
			{
				Logger.LogError("Error deserializing Campaign_VO. Exception :\n" + ((ex != null) ? ex.ToString() : null), null);
			}
		}
		else
		{
			Logger.LogError("Error requesting : " + response.RequestURI + "\n", null);
		}
		// Reached on every path, so the callback receives null after an HTTP failure or a thrown
		// deserialization error.
		this._onCampaignReceivedCallback?.Invoke(campaign_VO);
	}

	private readonly INetwork _network;

	private readonly API _api;

	private Action<ICampaign> _onCampaignReceivedCallback;
}
