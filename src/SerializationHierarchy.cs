/*
 * Walks an item hierarchy and mirrors it as a tree of scene, catalog-item and shelf objects under
 * the root, which Serialize then writes as JSON. Notes, StarIcons and Furnitures must be assigned
 * before AddToHierarchy runs, because each item looks up its note text, its new flag and whether
 * it roots a furniture there. A furniture's shelves become shelf nodes, and their contents are
 * walked in the shelf's sort order. Emitted internal ids are tracked so that duplicates get
 * logged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Note;
using static LORREDOR.Displayer.Scene.Document.DocumentStarItemIcons;
using LORREDOR.Displayer.Scene.FurnitureLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class DataSerializer
{
    /// <summary>
    /// Items of these types add no node of their own; their children attach to the current parent.
    /// </summary>
    private readonly List<string> _typesToIgnore = new List<string>
    {
        "CompositeObject3D",
        "InternalItem"
    };
    
    private readonly IDataObject _rootObject;
    public List<NoteModel> Notes { get; set; }
    public List<StarItemIcon> StarIcons { get; set; }
    public List<Furniture> Furnitures { get; set; }
    
    /// <summary>
    /// Ids already emitted. A duplicate is logged, but its node is still added.
    /// </summary>
    private List<string> _internalIds = new List<string>();
    
    /// <param name="rootObject">Guideline model object</param>
    /// <exception cref="ArgumentNullException"></exception>
    public DataSerializer(IDataObject rootObject)
    {
        _rootObject = rootObject ?? throw new ArgumentNullException(nameof(rootObject));
    }

    
    public bool Serialize(out string serializedData)
    {
        serializedData = null;
        try
        {
            // Null and default values are omitted, so for example IsNew false or a null note never
            // appears. On an exception the error is logged, false is returned and serializedData
            // stays null.
            serializedData = JsonConvert.SerializeObject(_rootObject, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                });
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError($"Data serializaion failed with exception:\n{ex}");
            return false;
        }
    }
    
    /// <param name="serializableItem">Starting point in the item hierarchy.</param>
    public int AddToHierarchy(ISerializableItem serializableItem)
    {
        // Starts at the root with no shelf or furniture context and returns the count of items
        // that failed.
        return AddToHierarchy(serializableItem, _rootObject);
    }
    
    /// <param name="serializableItem">Item to add to scene data.</param>
    /// <param name="parent">Parent node in scene objects hierarchy.</param>
    /// <param name="shelfParent">Current parent shelf.</param>
    /// <param name="furnitureNodesIds">Internal ids of nodes that belong to the same furniture as current item.</param>
    /// <returns>Number of items that could not be added.</returns>
    private int AddToHierarchy(ISerializableItem serializableItem, IDataObject parent, Shelf shelfParent = null,
        List<string> furnitureNodesIds = null)
    {
        // A null item counts as one error. This happens, for example, when a node is not an Item,
        // so its Model resolves to null.
        if (serializableItem == null)
        {
            Logger.LogError("Item model is undefined!");
            return 1;
        }
        
        var numItemErrors = 0;
        IDataObject currentObject;
        var type = serializableItem.GetItemType();
        var itemInternalId = serializableItem.GetInternalId();
        
        //Determine object type and hierarchy.
        if (type == "ModeledPointOfSale")
        {
            currentObject = new SceneObject(SceneObjectType.modeledStore);
        }
        else if (type == "Guideline")
        {
            currentObject = new SceneObject(SceneObjectType.bay);
        }
        else if (_typesToIgnore.Contains(type))
        {
            currentObject = parent;
        }
        else if (shelfParent?.InternalId != null && shelfParent.InternalId == itemInternalId)
        {
            // An item that shares the enclosing shelf's internal id is that shelf's own node,
            // already emitted as a ShelfObject, so it merges into it.
            currentObject = parent;
        }
        else
        {
            try
            {
                currentObject = new CatalogItemObject(serializableItem.GetExternalId(), itemInternalId);
                RegisterInternalId(itemInternalId);
            }
            catch (Exception ex)
            {
                Logger.LogError($"Error, skipping object serialization!\n{ex}");
                // A rejected id is logged but not counted as an error. currentObject stays the
                // parent, so the item's children are still walked and attached one level up.
                currentObject = parent;
            }
        }

        // Only a new object is attached. In the merged cases currentObject is the parent, which
        // would otherwise be added to its own children.
        if (!ReferenceEquals(currentObject, parent))
        {
            parent.Children.Add(currentObject);

            if (currentObject is SceneObject sObject)
            {
                //Add object notes and icons.
                var notes = Notes?.FindAll(n => n.ParentNodeId.ToString() == itemInternalId &&
                                                !string.IsNullOrEmpty(n.Comment));
                // All non-empty matching notes are joined with newlines, in list order.
                if (notes != null && notes.Count > 0)
                    sObject.NoteComment = string.Join("\n", notes.Select((x) => x.Comment).ToArray());
                
                if (currentObject is CatalogItemObject itemObject)
                {
                    var icon = StarIcons?.Find(starIcon => starIcon.parentId.ToString() == itemInternalId);
                    if (icon != null)
                        itemObject.IsNew = true;
                }
            }
        }
        
        //Check if the current item is a furniture root node.
        var furniture = Furnitures?.Find(f => f.RootNode.m_id.ToString() == itemInternalId);
        // For a furniture root, each shelf becomes a ShelfObject and its nodes are walked with
        // that shelf as context. Then only nodes directly under the furniture root are walked,
        // carrying the furniture's node id list.
        if (furniture != null)
        {
            foreach (var shelf in furniture.Shelves)
            {
                IDataObject shelfObject = new ShelfObject(shelf.ExternalId, shelf.InternalId);
                RegisterInternalId(shelf.InternalId);
                currentObject.Children.Add(shelfObject);
                foreach (var node in shelf.Nodes)
                    numItemErrors += AddToHierarchy((node as Item)?.Model, shelfObject, shelf);
            }

            var furnitureNodesList = furniture.Nodes.Select((Node n) => n.m_id.ToString()).ToList();
            foreach (var node in furniture.Nodes)
            {
                // Deeper furniture nodes are reached through their parents' recursion, filtered by
                // furnitureNodesIds.
                if(node.Parent != furniture.RootNode)
                    continue;
                
                numItemErrors += AddToHierarchy((node as Item)?.Model, currentObject, furnitureNodesIds : furnitureNodesList);
            }
        }
        //Handle furniture offload
        else if (shelfParent != null &&
                 serializableItem is ItemModel model)
        {
            // Inside a shelf, the non-deleted AllChildren are sorted by the shelf and each one is
            // walked with the same shelf context.
            var allChildren = model.Item.AllChildren.Where((node) => !node.IsDeleted).ToList();
            shelfParent.SortNodesList(allChildren);
            
            foreach (var node in allChildren)
                numItemErrors += AddToHierarchy((node as Item)?.Model, currentObject, shelfParent);
        }
        else
        {
            var children = serializableItem.GetChildren(false);
            foreach (var child in children)
            {
                // During a furniture walk, children from other furnitures are skipped.
                if (furnitureNodesIds != null && !furnitureNodesIds.Contains(child.GetInternalId()))
                    continue;
                
                numItemErrors += AddToHierarchy(child, currentObject, shelfParent, furnitureNodesIds);
            }
        }

        return numItemErrors;
    }

    private void RegisterInternalId(string internalId)
    {
        // Shelves without an internal id, for example, are not tracked.
        if (string.IsNullOrEmpty(internalId))
            return;
        
        if (_internalIds.Contains(internalId))
        {
            Logger.LogError($"{internalId} already added to guideline data!");
            return;
        }
        _internalIds.Add(internalId);
    }
}
