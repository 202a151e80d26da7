/*
 * Builds a visual representation for a catalog item asynchronously and hands it to a callback.
 * With variant info, it makes one creation request per entry, and a shared countdown triggers
 * assembly when it reaches zero. The countdown is decremented on every callback, failure and
 * skipped entry. Without variant info, it requests a single default Laid variant. Assembly groups
 * the variants by shape and restores the configured order where a shape has several variant infos.
 * It then builds the representation, passing null if construction throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * The purpose of this class is to create a VisualRepresentation for an item
 */
public class VisualRepresentationCreator
{
    /// <summary>
    /// The callback receives null when the item is null or the representation cannot be built.
    /// </summary>
    public void Create(ICatalogItem item, Action<IVisualRepresentation> onVisualRepresentationReady){
        if (item == null)
        {
            Logger.LogError("Can't create a variant for a null catalogItem");
            onVisualRepresentationReady(null);
            return;
        }

        // Accumulates variants from every callback, keyed by shape.
        var finalVariantsByShape = new Dictionary<ShapeType, List<IVariant>>();


        // ============= STEP 1 - If the item has variant info create variants from them ==========
        if(item.HasVariantInfo){
            // The lambdas capture this local, so callbacks and catch blocks decrement one shared
            // counter. With three entries, whichever finishes last, in any order, starts assembly.
            int variantsToCreate = item.VariantInfoLists.All.Count;
            
            foreach (var variantInfo in item.VariantInfoLists.All)
            {
                // Only textured 3D object variants keep their own texture
                if (variantInfo.Type != VariantType.SPECIFIC_3DMODEL)
                    variantInfo.Texture = item.Texture;
                
                // variantInfo could have 3D Object or Image
                if (variantInfo.Model3D != null){
                    // 3D variants take the item's color, or white if it has none, overwriting the
                    // variant info's color.
                    variantInfo.Color = item.Color ?? Color.white;
                    try{
                        // Every outcome must decrement the counter exactly once: success, null
                        // result, exception or unsupported entry. Otherwise assembly never runs or
                        // runs early.
                        _variantCreator.CreateFromAssetBundle(
                            variantInfo.Id, 
                            item.Type, 
                            variantInfo.ShapeType, 
                            variantInfo.Model3D, 
                            variantInfo.Texture, 
                            variantInfo.Color, 
                            variantInfo.Size, 
                            variantInfo.Model3D.IsPlanOrPoster,
                            variantInfo.IsDefault,
                            variantsByShape =>
                            {
                                // A null result is logged and still counted, so the other variants
                                // are still assembled.
                                if (variantsByShape != null)
                                    AddVariants(variantsByShape, finalVariantsByShape);
                                else
                                    Logger.LogError($"Variant for 3D type variant info {variantInfo.Id} is null");
                                
                                variantsToCreate--;
                                if (variantsToCreate == 0)
                                    OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                        });
                    }
                    catch (Exception e){
                        Logger.LogError($"Can't create variant for 3D type variant info {variantInfo.Id} of item : {item.Id}.\n{e}");
                        
                        variantsToCreate--;
                        if (variantsToCreate == 0)
                            OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                    }
                }
                else if(variantInfo.Type == VariantType.IMAGE){
                    // Image entries need no 3D model; the whole variant info is passed on.
                    try{
                        _variantCreator.CreateFromImageVariant(
                            variantInfo, 
                            item.Type, 
                            variantsByShape =>
                            {
                                if (variantsByShape != null)
                                    AddVariants(variantsByShape, finalVariantsByShape);
                                else
                                    Logger.LogError($"Variant for image type variant info {variantInfo.Id} is null");
                            
                                variantsToCreate--;
                                if (variantsToCreate == 0)
                                    OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                            }
                        );
                    }
                    catch (Exception e){
                        Logger.LogError($"Can't create a variant for image type variant info {variantInfo.Id} of item : {item.Id}.\n{e}");
                        
                        variantsToCreate--;
                        if (variantsToCreate == 0)
                            OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                    }
                }
                else{
                    // Entries with neither a model nor the IMAGE type are skipped but still
                    // counted down.
                    Logger.LogError($"Model 3D for variant {variantInfo.Id} of type {variantInfo.Type} is null. Can't create the variant.");
                    
                    variantsToCreate--;
                    if (variantsToCreate == 0)
                        OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                }
            }    
        }
        else{
            try{
                // ============== If the item doesn't have variant info then create a default variant for it
                ShapeType shapeType = ShapeType.Laid;
                // The default variant uses id "0", the Laid shape and the default flag. Its color
                // falls back from the item color to the custom color, then to white. It counts as
                // plan-or-poster if the item is a shelf talker, is a plan or poster, or has a
                // model that is one.
                _variantCreator.CreateFromAssetBundle(
                    "0", 
                    item.Type, 
                    shapeType, 
                    item.Model3D, 
                    item.Texture, 
                    item.Color ?? item.CustomColor ?? Color.white, 
                    item.Size, 
                    item.IsShelfTalker || item.IsPlanOrPoster ||  item.Model3D?.IsPlanOrPoster == true, 
                    true,
                    variantsByShape =>{
                        if (variantsByShape != null)
                            AddVariants(variantsByShape, finalVariantsByShape);
                        else
                            Logger.LogError($"variant for item {item.Id} is null");
                        
                        // Only one request is made, so assembly runs directly from its callback
                        // without a counter.
                        OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
                 });
            }
            catch (Exception e){
                Logger.LogError($"Can't create a variant for item : {item.Id}.\n{e}");
                OnAllVariantsReceived(item, finalVariantsByShape, onVisualRepresentationReady);
            }            
        }

    }
    
    /// <summary>
    /// For a shape seen for the first time, the incoming list itself is stored. Later variants of
    /// that shape are appended to that same list object.
    /// </summary>
    private void AddVariants(Dictionary<ShapeType, List<IVariant>> variantsByShape,
        Dictionary<ShapeType, List<IVariant>> variantsByShapeToFill)
    {
        foreach (var pair in variantsByShape)
        {
            if (variantsByShapeToFill.TryGetValue(pair.Key, out var variants))
                variants.AddRange(pair.Value);
            else
                variantsByShapeToFill.Add(pair.Key, pair.Value);
        }
    }

    private void OnAllVariantsReceived(ICatalogItem catalogItem, 
                                       Dictionary<ShapeType, List<IVariant>> variantsByShape, 
                                       Action<IVisualRepresentation> onVisualRepresentationReady)
    {
        List<IVariant> laidVariants = null;
        List<IVariant> hangingVariants = null;
        List<IVariant> mannequinVariants = null;
        
        // Reordering happens only when more than one variant info is configured for a shape. A
        // null list makes the lifted comparison false.
        bool laidReorderNeeded = catalogItem.VariantInfoLists?.Laid?.Count > 1;
        bool hangingReorderNeeded = catalogItem.VariantInfoLists?.Hanging?.Count > 1;
        bool mannequinReorderNeeded = catalogItem.VariantInfoLists?.Mannequin?.Count > 1;
        
        if (variantsByShape.ContainsKey(ShapeType.Laid))
            laidVariants = laidReorderNeeded ?  ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.Laid], catalogItem.VariantInfoLists.Laid) : variantsByShape[ShapeType.Laid]; 
        if (variantsByShape.ContainsKey(ShapeType.Hanging))
            hangingVariants = hangingReorderNeeded ?  ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.Hanging], catalogItem.VariantInfoLists.Hanging) : variantsByShape[ShapeType.Hanging];
        if (variantsByShape.ContainsKey(ShapeType.Mannequin))
            mannequinVariants = mannequinReorderNeeded ?  ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.Mannequin], catalogItem.VariantInfoLists.Mannequin) : variantsByShape[ShapeType.Mannequin];

        // A constructor exception is logged and null is passed on, so the callback is still
        // reached.
        VisualRepresentation visualRepresentation = null;
        try{
            visualRepresentation = new VisualRepresentation(laidVariants, hangingVariants, mannequinVariants);
        } 
        catch (Exception e){
            Logger.LogError($"Couldn't create a visual representation for item {catalogItem.Id}\n{e}");
        }

        onVisualRepresentationReady(visualRepresentation);
    }

    /// <summary>
    /// Swaps each configured id into its slot in place and returns the same list. deletedIndexes
    /// shifts slots back once per missing id. Example: configured ids A, B and C, with B missing
    /// and variants C, A. A is swapped into slot 0, giving A, C. B is missing, so the offset
    /// becomes 1. The range covers all but the last configured id, which leaves C in the last slot.
    /// </summary>
    private List<IVariant> ReorderToMatchVariantInfoListOrder(List<IVariant> variants, List<IVariantInfo> variantInfoList)
    {
        // Used to keep track of the indexes that will change when you swap two elements
        var deletedIndexes = 0;
        foreach (var variantInfoIndex in Enumerable.Range(0, variantInfoList.Count - 1))
        {
            // Matches by Id; with duplicate ids, FindIndex returns the first.
            int objectIndex = variants.FindIndex(variant => variant.Id == variantInfoList[variantInfoIndex].Id);
            if (objectIndex == -1)
            {
                // Then the variant doesn't exist because it failed to create and was removed from the list
                deletedIndexes++;
                continue;
            }
            //  ReorderObjectData messes up the placement of objects if it's not in the order of the config file
            if (objectIndex != (variantInfoIndex - deletedIndexes))
            {
                // Save current object, replace it with the object we want, and swap it in its original place.
                var temp = variants[variantInfoIndex - deletedIndexes];
                variants[variantInfoIndex - deletedIndexes] = variants[objectIndex];
                variants[objectIndex] = temp;
            }
        }

        return variants;
    }

    /// <summary>
    /// One VariantCreator per instance, shared by all Create calls.
    /// </summary>
    private readonly VariantCreator _variantCreator = new VariantCreator();
}
