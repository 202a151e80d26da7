/*
 * Builds an element filter that carries a list of 3D model ids. The private constructor hands the
 * category-to-values dictionary to the ElementFilter base, then copies the MODEL3D_IDS entry into
 * Model3dIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AssetFilter : ElementFilter, IAssetFilter 
{
    [Newtonsoft.Json.JsonProperty(PropertyName = "model3dIds")]
    public IList<string> Model3dIds { get; private set; }

    private AssetFilter(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent) : base(filterContent)
    { 
        bool filterContentIsCorrect = true;
        foreach(var filterPair in filterContent) 
        {
            switch (filterPair.Key)
            {
                case ElementFilter.FilterCategory.MODEL3D_IDS:
                    // A null or empty MODEL3D_IDS list marks the filter invalid, while other
                    // categories are ignored here.
                    if (filterPair.Value?.Any() == true)
                    { 
                        Model3dIds = filterPair.Value.ToList();
                    }
                    else
                    {
                        filterContentIsCorrect = false;
                    }
                    break;
            }
        }
        // This check runs after the whole dictionary is scanned, so a missing MODEL3D_IDS key
        // passes and leaves Model3dIds null; only a present but empty entry throws.
        if (!filterContentIsCorrect)
        {
            throw new ArgumentException("Cannot create AssetFilter, invalid or missing contents!");
        }
    }
}
