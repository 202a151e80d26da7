/*
 * Contract for fetching a campaign by id and passing the result to a callback.
 */
using System;

public interface ICampaignRequester
{
	void Request(string campaignId, Action<ICampaign> onCampaignReceived);
}
