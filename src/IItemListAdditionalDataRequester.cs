/*
 * Declares the step that fills in extra data for catalog items, reporting completion through a
 * callback.
 */
using System.Collections.Generic;

public interface IItemListAdditionalDataRequester {
    void Request(List<ICatalogItem> catalogItems,
                 bool requestAsset,
                 bool requestCompositeSource,
                 System.Action onCatalogItemsPopulated);
}
