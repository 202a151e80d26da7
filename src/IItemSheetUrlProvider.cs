/// <summary>
/// Turns a client base URL and item id into that item's sheet link.
/// </summary>
public interface IItemSheetUrlProvider
{
    /// <summary>
    /// Each implementation appends the id after its own fixed route text.
    /// </summary>
    string GetUrl(string clientBaseUrl, string itemId);
}
