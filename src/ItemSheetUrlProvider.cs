/// <summary>
/// V5 url provider
/// e.g. {clientBaseUrl}/catalog/cat-el-2265ce70-993c-11eb-8ff6-2189e5480ead
/// </summary>
public class ItemSheetUrlProvider : IItemSheetUrlProvider
{
    public string GetUrl(string clientBaseUrl, string itemId)
    {
        // The base url is not trimmed, so a trailing '/' yields '//catalog'.
        return clientBaseUrl + "/catalog/" + itemId;
    }
}
