/*
 * Turns the answer of the item search request into catalog items and hands them to the callback,
 * always with an empty list of missing ids.
 */
using System.Collections.Generic;
using System.Linq;

public partial class ItemListRequesterV4
{
    // Search request (/data/search/getlist): same "root/item" answer as the direct request, without missing ids
    private void OnInDirectRequestElementAvailable(IHttpResponse response, System.Action<List<ICatalogItem>, List<string>> onElementListReceivedCallback)
    {
        List<ICatalogItem> itemList = null;

        if (response.StatusDone)
        {
            try
            {
                VO_Element_Array elements = VO_Element_Array.FromListAnswer(response.Text);
                // An answer without an array gives an empty list, while a parse exception leaves
                // the list null.
                itemList = elements?.array != null ? elements.array.Values.Cast<ICatalogItem>().ToList() : new List<ICatalogItem>();
            }
            catch (System.Exception e)
            {
                Logger.LogError("Invalid item search list xml file! Exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        // The callback runs on every path, with a null list after a failed request or a failed
        // parse.
        onElementListReceivedCallback.Invoke(itemList, new List<string>());
    }
}
