/// <summary>
/// V4 url provider
/// e.g. {clientBaseUrl}/#/item/edit?itemId=cat-el-2265ce70-993c-11eb-8ff6-2189e5480ead
/// </summary>
public class ItemSheetUrlProviderV4 : IItemSheetUrlProvider
{
    public string GetUrl(string clientBaseUrl, string itemId)
    {
        // Everything after '#' stays in the browser and is never sent to the server.
        return clientBaseUrl + "/#/item/edit?itemId=" + itemId;
    }
}
