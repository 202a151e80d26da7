/*
 * Reads the search answer into a list of elements. The callback of the request is invoked on every
 * path, so callers must expect null lists whenever the request failed or its text could not be
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ServicesManager
{
    /// <summary>
    /// Answer of the search service (/data/search/getlist?id=N): parses the listed value objects
    /// and hands them to the callback of the search request N.
    /// </summary>
    private void OnSearchGetListRequestAnswered(IHttpResponse response)
    {
        List<IElement> voElements = null;
        List<string> unavailableElementIds = null;

        if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
        {
            try
            {
                // Both lists start empty. An answer that parses but holds no array therefore
                // reports empty lists rather than null.
                voElements = new List<IElement>();
                unavailableElementIds = new List<string>();

                VO_Element_Array elementsArray = VO_Element_Array.FromListAnswer(response.Text);
                if (elementsArray?.array != null)
                {
                    // Only the dictionary's values are kept, and unavailableElementIds stays empty
                    // here.
                    voElements = elementsArray.array.Values.Cast<IElement>().ToList();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Invalid search list xml file! Exception : " + e + "\n");
                voElements = null;
                unavailableElementIds = null;
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        InvokeSearchRequestCallback(response.RequestURI, voElements, unavailableElementIds);
    }
}
