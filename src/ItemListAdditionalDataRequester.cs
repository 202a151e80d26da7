/*
 * Adds extra data to a list of catalog items and runs one completion action once every item has
 * been counted. Request sorts each item onto a path. Composite objects fetch their source text one
 * at a time. Items with a generic or specific 3D model are grouped by model id for one asset-list
 * request. Items that need variants go through a variants request, which can lead to a second
 * asset-list request. All paths share the markAsPopulated counter, so each item has to be counted
 * once on every path, failures included, for the completion action to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ItemListAdditionalDataRequester : IItemListAdditionalDataRequester
{
    private readonly IItemTypes _itemTypes;
    private readonly ICompositeSourceRequester _compositeSourceRequester;
    private readonly IAssetListRequester _assetListRequester;
    private readonly ElementFilterFactory<IAssetFilter> _assetFilterFactory;
    private readonly IItemVariantsRequester _itemVariantsRequester;

    public ItemListAdditionalDataRequester(IItemTypes itemTypes, ICompositeSourceRequester compositeSourceRequester, IAssetListRequester assetListRequester, ElementFilterFactory<IAssetFilter> assetFilterFactory, IItemVariantsRequester itemVariantsRequester)
    {
        _itemTypes = itemTypes;
        _compositeSourceRequester = compositeSourceRequester;
        _assetListRequester = assetListRequester;
        _assetFilterFactory = assetFilterFactory;
        _itemVariantsRequester = itemVariantsRequester;
    }

    public void Request(List<ICatalogItem> catalogItems, bool requestAsset, bool requestCompositeSource, Action onCatalogItemsPopulated)
    {
        // An empty list is rejected because no item would ever call markAsPopulated, so the
        // completion action could never run.
        if (catalogItems is null || catalogItems.Count == 0)
            throw new ArgumentException("Trying to populate a null or empty list of items.");
        if (onCatalogItemsPopulated is null)
            throw new ArgumentNullException("onCatalogItemsPopulated");

        // With both flags off there is nothing to fetch, so the action runs at once without any
        // counting.
        if (!requestAsset && !requestCompositeSource)
        {
            onCatalogItemsPopulated.Invoke();
            return;
        }

        // Items are keyed by 3D model id so that items sharing a model are served by one asset.
        // For example, three items on model m1 give one key holding a list of three.
        Dictionary<string, List<ICatalogItem>> itemsWith3dModelByModel3dId = new Dictionary<string, List<ICatalogItem>>();
        Dictionary<string, ICatalogItem> itemsWithVariantsById = new Dictionary<string, ICatalogItem>();
        int totalPopulatedCatalogItemsCount = 0;

        // Adds a batch size to the running total and runs the completion action when the total
        // equals the list count. Example with five items: two composite items report 1 each, two
        // items on one model report 2 together from the asset callback, and one variant item
        // reports 1 later, giving 5, which fires the action. The test is equality, so a total that
        // stops short of the count never fires it.
        Action<int> markAsPopulated = populatedCatalogItemsNumber =>
        {
            totalPopulatedCatalogItemsCount += populatedCatalogItemsNumber;

            if (catalogItems.Count == totalPopulatedCatalogItemsCount)
                onCatalogItemsPopulated.Invoke();
        };

        foreach (var item in catalogItems)
        {
            // Composite objects are found by comparing the item type with the configured composite
            // type name, and they never take the asset or variant paths.
            if (item.Type == _itemTypes.CompositeObject3D.Name)
            {
                if (requestCompositeSource)
                {
                    // Without a URL there is nothing to fetch, so the source becomes empty and the
                    // item is counted now.
                    if (string.IsNullOrEmpty(item.CompositeSourceUrl))
                    {
                        Logger.LogWarning("Composite source url is null or empty for item " + item.Id + ". Set its source to string empty.");
                        item.CompositeSource = string.Empty;
                        markAsPopulated.Invoke(1);
                        continue;
                    }

                    try
                    {
                        // The item is counted in the callback once the source arrives. A throw
                        // while issuing the request is counted in the catch instead, so the item
                        // is counted once either way.
                        _compositeSourceRequester.Request(item.Id, item.CompositeSourceUrl, source =>
                        {
                            item.CompositeSource = source;
                            markAsPopulated.Invoke(1);
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error while requesting composite source for item  " + item.Id + "\n" + e.Message);
                        markAsPopulated.Invoke(1);
                    }
                }
                else
                {
                    // Composite items are still counted when their source isn't wanted, or the
                    // total could never reach the list count.
                    markAsPopulated.Invoke(1);
                }
            }
            else
            {
                if (requestAsset)
                {
                    // The order of checks decides the path. A GENERIC model takes priority over
                    // variants, but ShouldRequestVariants takes priority over a SPECIFIC model.
                    // For example, a SPECIFIC item with ShouldRequestVariants set takes the
                    // variant path. An item with a null Model3D can only reach the variant branch
                    // or the final branch.
                    if (item.Model3D?.ModelType == Model3DType.GENERIC)
                    {
                        if (!itemsWith3dModelByModel3dId.ContainsKey(item.Model3D.Id))
                            itemsWith3dModelByModel3dId.Add(item.Model3D.Id, new List<ICatalogItem> { item });
                        else
                            itemsWith3dModelByModel3dId[item.Model3D.Id].Add(item);
                    }
                    // Check if the item has 3D variants and add the item to itemsWithVariants dictionary
                    else if (item.ShouldRequestVariants)
                    {
                        itemsWithVariantsById.Add(item.Id, item);
                    }
                    else if (item.Model3D?.ModelType == Model3DType.SPECIFIC)
                    {
                        if (!itemsWith3dModelByModel3dId.ContainsKey(item.Model3D.Id))
                            itemsWith3dModelByModel3dId.Add(item.Model3D.Id, new List<ICatalogItem> { item });
                        else
                            itemsWith3dModelByModel3dId[item.Model3D.Id].Add(item);
                    }
                    else
                    {
                        markAsPopulated.Invoke(1);
                    }
                }
                else
                {
                    markAsPopulated.Invoke(1);
                }
            }
        }

        // The batch requests start only after the loop, so every grouped item is already in its
        // dictionary when its request is issued.
        if (itemsWith3dModelByModel3dId.Count > 0)
        {
            RequestAssetList(markAsPopulated, itemsWith3dModelByModel3dId);
        }

        if (itemsWithVariantsById.Count > 0)
        {
            RequestItemVariants(markAsPopulated, itemsWithVariantsById);
        }
    }

    /// <summary>
    /// Sends one asset-list request filtered by every collected model id. In the callback it gives
    /// each model's asset to all items in that group, and each group reports its own item count.
    /// </summary>
    private void RequestAssetList(Action<int> markAsPopulated, Dictionary<string, List<ICatalogItem>> itemsWith3dModelByModel3dId)
    {
        List<string> model3dIdsToRequest = itemsWith3dModelByModel3dId.Keys.ToList();

        try
        {
            IAssetFilter filter = _assetFilterFactory.Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                {ElementFilter.FilterCategory.MODEL3D_IDS, model3dIdsToRequest}
            });

            _assetListRequester.Request(filter, assetList =>
            {
                // An empty or missing reply still counts every grouped item, flattened across the
                // groups. For example, groups of 2 and 3 report 5.
                if (assetList is null || assetList.Count == 0)
                {
                    Logger.LogWarning($"No assets received for {model3dIdsToRequest.Count} requested 3d models!");
                    markAsPopulated.Invoke(itemsWith3dModelByModel3dId.Values.SelectMany(x => x).ToList().Count);
                    return;
                }

                foreach (var itemsWith3dModelPair in itemsWith3dModelByModel3dId)
                {
                    string model3dIdToLookFor = itemsWith3dModelPair.Key;
                    // SingleOrDefault throws if two assets share this model id. A found asset is
                    // removed so that later lookups scan a shorter list.
                    IAsset asset = assetList.SingleOrDefault(asset => asset.Model3dId == model3dIdToLookFor);

                    if (asset != null)
                    {
                        assetList.Remove(asset);
                    }
                    else
                    {
                        Logger.LogError($"Did not receive any asset for model3D {model3dIdToLookFor} ( {itemsWith3dModelPair.Value.Count} items concerned )");
                    }

                    foreach (var item in itemsWith3dModelPair.Value)
                    {
                        // Items whose model got no asset are set to null.
                        item.Model3D.Asset = asset;
                    }

                    markAsPopulated.Invoke(itemsWith3dModelPair.Value.Count);
                }
            });
        }
        catch (Exception e)
        {
            // If building the filter or issuing the request throws, every grouped item is counted
            // so the completion total can still be reached.
            Logger.LogError("Could not request asset list for items.\n" + e);
            markAsPopulated.Invoke(itemsWith3dModelByModel3dId.Values.SelectMany(x => x).ToList().Count);
        }
    }

    /// <summary>
    /// Gives assets to variant infos grouped by model id, but reports completion once with
    /// itemsCount. itemsCount is the number of items that contributed modelled variants, not the
    /// number of variant infos, because several variants and items can share one model.
    /// </summary>
    private void RequestAssetList(Action<int> markAsPopulated, Dictionary<string, List<IVariantInfo>> model3DVariantInfoListByModel3dId, int itemsCount)
    {
        List<string> model3dIdsToRequest = model3DVariantInfoListByModel3dId.Keys.ToList();

        try
        {
            IAssetFilter filter = _assetFilterFactory.Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                {ElementFilter.FilterCategory.MODEL3D_IDS, model3dIdsToRequest},
            });

            _assetListRequester.Request(filter, assetList =>
            {
                if (assetList is null || assetList.Count == 0)
                {
                    Logger.LogWarning($"No assets received for {model3dIdsToRequest.Count} requested 3d models ( {model3DVariantInfoListByModel3dId.Values.SelectMany(x => x).ToList().Count} variant info concerned )");
                    markAsPopulated.Invoke(itemsCount);
                    return;
                }

                foreach (var model3DWithVariantInfoPair in model3DVariantInfoListByModel3dId)
                {
                    string model3dIdToLookFor = model3DWithVariantInfoPair.Key;
                    IAsset asset = assetList.SingleOrDefault(asset => asset.Model3dId == model3dIdToLookFor);

                    if (asset != null)
                    {
                        assetList.Remove(asset);
                    }
                    else
                    {
                        Logger.LogError($"Did not receive any asset for model3D {model3dIdToLookFor} ( {model3DWithVariantInfoPair.Value.Count} variant info concerned )");
                    }

                    foreach (var variantInfo in model3DWithVariantInfoPair.Value)
                    {
                        variantInfo.Model3D.Asset = asset;
                    }
                }

                markAsPopulated.Invoke(itemsCount);
            });
        }
        catch (Exception e)
        {
            Logger.LogError("Could not request asset list for 3D variant info.\n" + e);
            markAsPopulated.Invoke(itemsCount);
        }
    }

    /// <summary>
    /// Fetches variants for every collected item id in one call and copies each item's variant
    /// lists onto it. It then sets the default variants and gathers every variant that has a 3D
    /// model, keyed by model id, for a single follow-up asset request. Items settled here are
    /// counted at once. Items with modelled variants are counted later by that asset request.
    /// </summary>
    private void RequestItemVariants(Action<int> markAsPopulated, Dictionary<string, ICatalogItem> itemsWithVariantsById)
    {
        // This map is shared by all items in the callback, so variants of different items on the
        // same model end up in one list.
        Dictionary<string, List<IVariantInfo>> model3DVariantInfoListByModel3dId = new Dictionary<string, List<IVariantInfo>>();

        try
        {
            _itemVariantsRequester.Request(itemsWithVariantsById.Keys.ToList(), itemsVariantsList =>
            {
                if (itemsVariantsList == null || itemsVariantsList.Count == 0)
                {
                    Logger.LogWarning($"No item variants received for {itemsWithVariantsById.Count} items !");
                    markAsPopulated.Invoke(itemsWithVariantsById.Count);
                    return;
                }

                int itemsCountToBePopulated = 0;

                foreach (var itemId in itemsWithVariantsById.Keys)
                {
                    // Find returns the first entry for this id, or null when the reply leaves the
                    // item out.
                    var itemVariants = itemsVariantsList.Find(iv => iv.ItemId == itemId);
                    if (itemVariants is null)
                    {
                        markAsPopulated.Invoke(1);
                        Logger.LogError("Item variants not received for item with id " + itemId);
                        continue;
                    }

                    // An item whose reply has no All list is counted without its lists being
                    // copied.
                    if (itemVariants.VariantInfoLists?.All is null)
                    {
                        markAsPopulated.Invoke(1);
                        continue;
                    }

                    itemsWithVariantsById[itemId].VariantInfoLists = itemVariants.VariantInfoLists;

                    if (itemsWithVariantsById[itemId].VariantInfoLists != null)
                    {
                        // Each list gets a default only when it is non-empty, because
                        // SetDefaultVariant falls back to index 0.
                        if (itemsWithVariantsById[itemId].VariantInfoLists.Laid?.Count > 0)
                        {
                            SetDefaultVariant(itemsWithVariantsById[itemId].VariantInfoLists.Laid,
                                itemVariants.DefaultVariantIds.Laid);
                        }

                        if (itemsWithVariantsById[itemId].VariantInfoLists.Hanging?.Count > 0)
                        {
                            SetDefaultVariant(itemsWithVariantsById[itemId].VariantInfoLists.Hanging,
                                itemVariants.DefaultVariantIds.Hanging);
                        }

                        if (itemsWithVariantsById[itemId].VariantInfoLists.Mannequin?.Count > 0)
                        {
                            SetDefaultVariant(itemsWithVariantsById[itemId].VariantInfoLists.Mannequin,
                                itemVariants.DefaultVariantIds.Mannequin);
                        }
                    }

                    // Fill variantInfoList Dictionary with 3d model as key
                    bool hasListOfModels = false;
                    // An item is deferred if any variant in All has a Model3D. For example,
                    // variants [no model, model m2] defer the item and add m2 to the shared map.
                    foreach (var variant in itemVariants.VariantInfoLists.All)
                    {
                        if (variant?.Model3D is not null)
                        {
                            hasListOfModels = true;
                            if (!model3DVariantInfoListByModel3dId.ContainsKey(variant.Model3D.Id))
                            {
                                model3DVariantInfoListByModel3dId.Add(variant.Model3D.Id, new List<IVariantInfo> { variant });
                            }
                            else
                            {
                                model3DVariantInfoListByModel3dId[variant.Model3D.Id].Add(variant);
                            }
                        }
                    }

                    // Deferred items are only tallied here, and the asset request reports them
                    // together.
                    if (hasListOfModels)
                    {
                        itemsCountToBePopulated++;
                        continue;
                    }

                    markAsPopulated.Invoke(1);
                }

                // When no item had a modelled variant, every item was already counted in the loop,
                // so no asset request is made.
                if (itemsCountToBePopulated > 0)
                {
                    // Request 3D models and prepare variants list
                    RequestAssetList(markAsPopulated, model3DVariantInfoListByModel3dId, itemsCountToBePopulated);
                }
            });
        }
        catch (Exception e)
        {
            Logger.LogError("Could not request items variants list.\n" + e);
            markAsPopulated.Invoke(itemsWithVariantsById.Count);
        }
    }

    /// <summary>
    /// Marks the first variant whose id matches and stops; if none matches, the first entry is
    /// marked instead. For example, ids [a, b, c] with default b mark b, and with default x mark a.
    /// Callers pass only non-empty lists.
    /// </summary>
    private void SetDefaultVariant(List<IVariantInfo> variantInfoList, string defaultVariandId)
    {
        foreach (var variant in variantInfoList)
        {
            if (variant.Id == defaultVariandId)
            {
                variant.IsDefault = true;
                return;
            }
        }

        variantInfoList[0].IsDefault = true;
    }
}
