using System;
using System.Linq;
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Collision;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// Loads the requested items onto a new slab, or moves them onto a wall with holders. The loads
    /// finish asynchronously, and the command counts as done once the number of load callbacks
    /// reaches the sum of all quantities.
    /// </summary>
    internal class ImportItemsCommand : ISynchronizedCommand
    {
        private ItemImportUtil.ImportOption m_importOption;
        private List<ItemImportUtil.RequestedItem>  m_requestedItems;
        private InternalItem                        m_currentParent;
        private bool                                m_isDone;
        
        // An item can have quantity larger than one.
        // Key: VO element id,
        // 1 Because the first is created as the source for the rest, the rest are this value
        private Dictionary<string, int> m_loadedItemsQuantities;   
        /// <summary>
        /// This is the sum of all quantities. m_nbLoadedItems counts every callback, failed loads
        /// included, so a failed load does not block completion.
        /// </summary>
        private int m_totalItemsCount = 0;
        private int m_nbLoadedItems   = 0;
        
        // Container for created nodes, beginning with the currentParent that holds the slab or the wall
        // Followed by all created items
        private List<Node>         m_createdNodes = new List<Node>();
        /// <summary>
        /// Undo deletes the created nodes through this command, and a redo calls its Undo to bring
        /// them back.
        /// </summary>
        private DeleteCommand      m_deleteCmd    = new DeleteCommand(true);
        private List<Transform>    m_holders      = new List<Transform>();
        
        // Needed dimensions for expanding new surfaces
        private Vector3            m_wallInitialSize;
        private Vector3            m_slabInitialSize;
        private float              m_holderLength;
        
        private static readonly string m_name = "ImportItems";
        
        private float startTime;

        // To support matching interface signature
        public ImportItemsCommand() {}
        
        public ImportItemsCommand(List<ItemImportUtil.RequestedItem> requestedItems, ItemImportUtil.ImportOption option)
        {
            m_requestedItems = requestedItems;
            m_importOption   = option;
        }
        
        #region ICommand
        
        public bool Do()
        {
            startTime = Time.time;
            // A non-empty list means the command was undone after it finished, so the redo
            // restores the deleted nodes instead of loading again.
            if (m_createdNodes != null && m_createdNodes.Count > 0)
            {
                // Command is redone after it has been undone - there are already created Nodes to revert back to
                m_deleteCmd.Undo();
                return true;
            }
            
            m_isDone = false;
            if (ManipulationsManager.GetInstance().SelectedNodes.Count > 0)
            {
                CommandManager.GetInstance().SetCommand<SelectCommand>(Node.Nothing);
            }
            
            // The user can only add to the root node
            Node parent = SceneManager.GetInstance().GetRootNode();
            
            // Create the new structure
            m_currentParent = CreatePrefabItem("Slab", parent, Vector3.zero);
            m_currentParent.transform.position = FindFreeSpotInFront(0.5f, m_currentParent);
            // Measured before any item is added, so this is the bare prefab size. It drives the
            // item shift and the steps of slab growth.
            m_slabInitialSize = m_currentParent.HierarchyAABB.Size;
            
            // The new structure will be visible on reveal of its structural items
            m_currentParent.IsVisible = false;
            // The total is set before any load starts, so a callback that fires during
            // CreateImportedItems compares against the real total.
            m_totalItemsCount = GetTotalItemsCount(m_requestedItems);
            CreateImportedItems();
            
            return true;
        }

        public void Undo()
        {
            // The selection is rebuilt to hold exactly the created nodes before m_deleteCmd runs.
            new SelectCommand(null).Do();
            foreach (var node in m_createdNodes)
            {
                new AddToSelectionCommand(node).Do();
            }
            m_deleteCmd.Do();
            // Now that the custom structure has been deleted, remove the remaining references to it
            m_holders.Clear();
            m_currentParent = null;
            m_loadedItemsQuantities.Clear();
            m_totalItemsCount = 0;
            m_nbLoadedItems = 0;
        }

        /// <summary>
        /// Go through all items, order by size and add them in the slab, or wall/holder, depending on use case
        /// Decorations (MultiShape on Table variant) that are on the same holder will be stacked on the previous item. 
        /// Those that are on another holder will be added on the wall.
        /// </summary>
        private void CreateImportedItems()
        {
            // Key is the voElementId, value is the number of copies still to create. Example:
            // quantity 3 starts one load now and stores 2, and the total counts all 3.
            m_loadedItemsQuantities = new Dictionary<string, int>();
            // The position defines where the custom structure will be
            var position = m_currentParent.transform.position + new Vector3(0, m_slabInitialSize.y, 0);
            // FlatSurface drops items as Floor; every other option uses Shelf.
            DropSnapType dropSnapType = m_importOption == ItemImportUtil.ImportOption.FlatSurface ? 
                DropSnapType.Floor : DropSnapType.Shelf;
            
            foreach (var reqItem in m_requestedItems)
            { 
                var command = new CreateItemCommand(reqItem.voElementId, position, Quaternion.identity, 
                    m_currentParent, dropSnapType);
                var voElementId = reqItem.voElementId;
                // If the first load fails, no loaded item exists to copy a position from. The
                // copies then start at the shared slab position, and the entry is removed first so
                // OnSingleItemCreated cannot spawn them a second time.
                command.OnDone += info =>
                {
                    int rest;
                    if ((info == null || info.loadedItem == null) &&
                        m_loadedItemsQuantities.TryGetValue(voElementId, out rest))
                    {
                        m_loadedItemsQuantities.Remove(voElementId);
                        for (int i = 0; i < rest; i++)
                        {
                            var copyCommand = new CreateItemCommand(voElementId, position, Quaternion.identity,
                                m_currentParent, dropSnapType);
                            copyCommand.OnDone += OnSingleItemCreated;
                            copyCommand.Do();
                        }
                    }
                    // Called for failed loads too, so the failure still counts toward the total.
                    OnSingleItemCreated(info);
                };
                
                if (reqItem.quantity > 1)
                {
                    // Each voElementId with quantity above one may appear only once in the request
                    // list, because Dictionary.Add throws on a repeated key. The entry is stored
                    // before command.Do, so a callback that fires at once still finds it.
                    m_loadedItemsQuantities.Add(reqItem.voElementId, reqItem.quantity - 1);
                }
                
                command.Do();
            }
        }
        
        private void OnSingleItemCreated(ItemLoadInfo loadedItemInfo)
        {
            if (loadedItemInfo != null && loadedItemInfo.loadedItem != null)
            {
                // This moves a wide item right so that its left edge stays over the slab. Example:
                // extents.x 0.8 and slab width 1.0 give xShift 0.3, so the item moves 0.31.
                float xShift = loadedItemInfo.loadedItem.GetExtents().x - m_slabInitialSize.x * 0.5f;
                if (xShift > 0)
                {
                    loadedItemInfo.loadedItem.transform.Translate(new Vector3(xShift + 0.01f, 0, 0));
                }
                
                // Check the quantity dictionary if more items have to be loaded from this type
                var qty = 0;
                var voElemId = loadedItemInfo.loadedItem.Model.GetExternalId();
                
                // The copies start at the loaded item's position with its drop type. The entry is
                // removed afterwards, so each voElementId spawns its copies only once.
                if (m_loadedItemsQuantities.TryGetValue(voElemId, out qty))             
                {
                    for (int i = 0; i < qty; i++)
                    {
                        var command = new CreateItemCommand(voElemId, loadedItemInfo.loadedItem.transform.position, 
                            Quaternion.identity, m_currentParent, loadedItemInfo.loadedItem.Model.DropSnapType);
                        // CreateItemCommand is stateful, AddListener not used
                        command.OnDone += OnSingleItemCreated;
                        command.Do();
                    }
                    
                    m_loadedItemsQuantities.Remove(voElemId);
                }
            }
            
            m_nbLoadedItems++;
            // Equality fires OnAllItemsLoaded once, on the last callback.
            if (m_nbLoadedItems == m_totalItemsCount)
            {
                OnAllItemsLoaded();
            }
        }

        private void OnAllItemsLoaded()
        {
            if(m_importOption == ItemImportUtil.ImportOption.FlatSurface)
            {
                m_currentParent.IsVisible = true;
                m_createdNodes.Add(m_currentParent);
                PlaceOnSlab(m_currentParent);
            }
            else
            {
                // The slab is replaced by a wall. Its children move to the wall before the slab is
                // destroyed, so the loaded items survive.
                m_currentParent.IsDeleted = true;
                
                // Replace the slab with a wall in order to get the next structure going - replacing slab for wall and holders
                var wall = CreatePrefabItem("Wall", SceneManager.GetInstance().GetRootNode(), m_currentParent.transform.position);
                // Taken before the items are transferred, so this is the bare wall prefab size.
                m_wallInitialSize = wall.HierarchyAABB.Size;
                
                // Items and unused structures will be transferred to the new wall structure
                m_currentParent.TransferChildrenTo(wall);
                m_currentParent.DestroyRecursively(false);
                // The new parent will get the items, this is the top most structure created and returned
                m_currentParent = wall;
                // The wall is placed only after it exists, and FindFreeSpotInFront leaves the wall
                // itself out of the occupied bounds.
                m_currentParent.transform.position = FindFreeSpotInFront(0.5f, m_currentParent);
                
                m_createdNodes.Add(m_currentParent);
                PlaceOnWall(wall);
            }
            
            CameraController.Main.FocusOnScene(
                CameraController.ViewOrientation.Custom, true, CameraController.FocusFitScheme.AutoFit,
                m_createdNodes);
            OnDone();
        }

        private void OnDone()
        {
            m_isDone = true;
            float duration = Time.time - startTime;
            Debug.Log($"Imported {m_totalItemsCount} items in {duration} seconds ({m_requestedItems.Count} refs)");
        }

        /// <summary>
        /// Lays items in rows along Z, starting a new row further along X when a row would exceed
        /// the slab depth. The slab widens along X as needed, and its depth is fitted to the
        /// deepest row at the end.
        /// </summary>
        private void PlaceOnSlab(InternalItem slabNode)
        {
            List<Node> visibleNodes = new List<Node>();
            slabNode.GetChildren(ref visibleNodes, true, false);
            List<Item> visibleItems = SortAndOrderBySize(visibleNodes, 0, true);
            Dictionary<string, List<int>> visibleItemsIndexByFolderId = MapItemListIndexesByCategoryId(visibleItems);
            
            // The full slab depth is the capacity of one row.
            float extentZ = slabNode.GetExtents().z * 2;
            
            float currRowSizeZ = 0;
            float maxSizeZ = 0;
            // Snapping points for item placement - the added item has to be snapped to the leftmost back 
            float currItemPlanPosX = 0;
            var prevFolderId = "";
            var prevItemIndex = -1;

            SelectCommand select = new SelectCommand(slabNode);
            select.Do();
            AlignGizmo alignGizmo = AlignGizmo.GetInstance();
            alignGizmo.Align(new List<Node> { slabNode }, AlignMode.ALIGN_SIDES, "back");
            alignGizmo.Align(new List<Node> { slabNode }, AlignMode.ALIGN_SIDES, "left");
            
            // Unselect the slab so that it does not take part in the group alignment
            SelectCommand empty = new SelectCommand(Node.Nothing);
            empty.Do();

            // Reused for every row. It distributes whatever is selected, and that selection is
            // built from the row's items through AddToSelectionCommand and emptied after each row.
            DistributeSpaceCommand align = new DistributeSpaceCommand("left", true);
            int r = 0;

            // Padding used to return to a new rows from the end of the previous row
            float rowSizeInc = 0;

            foreach (var folderId in visibleItemsIndexByFolderId.Keys)
            {
                var itemsIndexes = new List<int>();
                visibleItemsIndexByFolderId.TryGetValue(folderId, out itemsIndexes);
                var prevItemIdxInThisFolder = -1;
                
                foreach (var itemIndex in itemsIndexes)
                {
                    // Experiment: abort trying to stack this if the previous item is the first in its folder;
                    // in other words: only allow stacking on same-folder items 
                    var stackingOnPrevItemInSameFolder = !itemsIndexes.Contains(prevItemIdxInThisFolder) && r > 0;
                    // Indexes come from a map built from this same list, so an out-of-range index
                    // is skipped.
                    if (itemIndex >= visibleItems.Count)
                    {
                        continue;
                    }
                    var visibleItem = visibleItems[itemIndex]; 
                    var aabbSize = visibleItem.HierarchyAABB.Size;
                        
                    // Stacking needs a flat multi-shape item (height below both width and depth)
                    // and an earlier item in this folder resting below y 1. prevFolderId holds the
                    // previous item's external id, so the two items must also share an external
                    // id.
                    var stack =
                        (visibleItem is MultiShapeItem) &&
                        prevItemIdxInThisFolder > -1 &&
                        prevFolderId.Equals(visibleItem.Model.GetExternalId()) &&
                        aabbSize.y < aabbSize.z && aabbSize.y < aabbSize.x &&
                        visibleItems[prevItemIdxInThisFolder].transform.position.y < 1f
                        ;
                    
                    if (!stack)
                    {
                        if (prevItemIdxInThisFolder > -1)
                        {
                            visibleItems[prevItemIdxInThisFolder].UpdateBounds(false, false);
                        }
                    }
                    
                    // Stack items?
                    if (!stack)
                    {
                        // And currently for all items, not only those for which placement on the slab has been determined
                        if (currRowSizeZ + aabbSize.z > extentZ)
                        {
                            // -- Recentralize the current row and start a new one
                            align.Do();
                            empty.Do();
                            
                            // Go to an empty row
                            currRowSizeZ = 0;
                            currItemPlanPosX += rowSizeInc;

                        }
                    }

                    // Example: row at X 1.2, item width 0.5, slab width 1.5 give 1.2 + 0.5 + 0.05
                    // - 1.5 = 0.25, so the slab grows.
                    float newWidth = currItemPlanPosX + aabbSize.x + 0.05f - slabNode.GetExtents().x * 2;
                    if (newWidth > 0)
                    {
                        IncreaseSlabWidth(slabNode, newWidth);
                    }
                    
                    if (stack)
                    {
                        // The stacked item sits one item height above the previous one and becomes
                        // its child. The row's base item is selected, so distribution moves the
                        // base together with its stack.
                        var pos = aabbSize.y * Vector3.up + visibleItems[prevItemIdxInThisFolder].transform.position;
                        visibleItem.Transform.position = pos;
                        visibleItem.Parent = visibleItems[prevItemIdxInThisFolder];
                        new AddToSelectionCommand(visibleItems[prevItemIndex]).Do();
                    }
                    else
                    {
                        prevItemIndex = itemIndex;

                        currRowSizeZ += aabbSize.z;

                        visibleItem.Transform.Translate(new Vector3(currItemPlanPosX, 0, 0), Space.World);
                        
                        new AddToSelectionCommand(visibleItem).Do();
                        
                        // rowSizeInc tracks the widest item seen plus 0.05 and is never reset, so
                        // each new row steps by the widest width so far.
                        if (rowSizeInc < aabbSize.x + 0.05f)
                        {
                            rowSizeInc = aabbSize.x + 0.05f;
                        }
                    }
                    prevFolderId = visibleItem.Model.GetExternalId();
                    prevItemIdxInThisFolder = itemIndex;
                    
                    if (maxSizeZ < currRowSizeZ)
                    {
                        maxSizeZ = currRowSizeZ;
                    }
                }
                r++;
            }

            // Finally, realign the last row
            align.Do();
            empty.Do();

            // The slab depth is fitted to the deepest row, then the node's origin is moved back
            // onto the mesh.
            AdjustSlabDepth(slabNode, maxSizeZ);
            RecenterAssetTransform(slabNode);

            // Refresh the slab pickable's bounds since it was resized
            var pickable = slabNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                // Refreshes slab pickable node's bounds , which are its AABB in its spatial component in CullingManager
                pickable.RefreshBounds();
            }
            // Recalc the hierarchy AABB
            slabNode.UpdateBoundsFull();
        }

        /// <summary>
        /// Go through all items, order by size - treat the wall until there is an item that cannot hang on a holder
        /// directly and create a slab to store it for placement on the floor. The same goes for huge wall items of all
        /// sizes, since there are curved shelves.
        /// It adds all the wall items on holder snap points, recenters them and updates the bounds accordingly. As it
        /// goes, it will add more item holders and should there be the wall item that is too high up, it will take the
        /// holder structure down until its off the floor, adjusting the wall height as it does. After all these
        /// operations, the wall structure is returned.
        /// </summary>
        private void PlaceOnWall(InternalItem wallNode)
        {
            // Hangs items that can hang in rows on holders, starting from the top of the wall.
            // Items that cannot hang go to a separate slab, and the wall is removed when no item
            // hung on it.
            List<Node> childNodes = new List<Node>();
            wallNode.GetChildren(ref childNodes, true, false);
            // Sorted by height, tallest first.
            List<Item> items = SortAndOrderBySize(childNodes, 1, false);
            Dictionary<string, List<int>> itemsIndexByFolderId = MapItemListIndexesByCategoryId(items);
            
            // The default spot for the slab node and the wall - the structure is calculated from the wall's base
            Vector3 planPos = wallNode.transform.position + new Vector3(0, m_wallInitialSize.y - 0.1f, -m_wallInitialSize.z * 0.5f);
            
            InternalItem holder = CreatePrefabItem("Holder", wallNode, planPos);
            m_holders.Add(holder.transform);
            var snapCollider = holder.GetComponentInChildren<AxisSnapCollider>();
            m_holderLength = holder.HierarchyAABB.Size.z;
            planPos -= new Vector3(0, 0, m_holderLength * 0.5f);
            holder.transform.position = planPos;
            
            float currRowSizeZ = 0;
            float prevRowSizeY = 0;
            var prevFolderId = "";
            // This slab node, once created, will take in all the items taken off the wall
            InternalItem slabNodeForTop = null;
            bool wallNodeResized = false;
            
            var prefabItem = wallNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            
            int r = 0;
            foreach (var folderId in itemsIndexByFolderId.Keys)
            {
                var itemsIndexes = new List<int>();
                itemsIndexByFolderId.TryGetValue(folderId, out itemsIndexes);
                var prevItemIdxInThisFolder = -1;
                foreach (var itemIndex in itemsIndexes)
                {
                    var item = items[itemIndex];
                    // Experiment: abort trying to stack this if the previous item is the first in its folder;
                    // in other words: only allow stacking on same-folder items 
                    
                    bool stackingOnPrevItemInSameFolder = !itemsIndexes.Contains(prevItemIdxInThisFolder) && holder.ChildCount > 0;
                    
                    var mshapeItem = item as MultiShapeItem;
                    if ((mshapeItem != null && mshapeItem.HasAVariantForShape(ShapeType.Hanging)) || item.CanHaveBlisterBehaviour)
                    {
                        var aabbSize = item.HierarchyAABB.Size;
                        // No previous row for the first item to stack: set to the first item's height in the new wall holder
                        if (prevRowSizeY == 0)
                        {
                            prevRowSizeY = aabbSize.y;
                        }

                        bool newFolder = !prevFolderId.Equals(item.Model.GetExternalId()) && holder.ChildCount > 0;
                        
                        // A new holder row starts on a change of external id, on the same-folder
                        // flag, or when the row would pass 95% of the holder length. Example: a
                        // holder 2.0 long takes up to 1.9.
                        if (stackingOnPrevItemInSameFolder || newFolder || currRowSizeZ + aabbSize.z > m_holderLength * 0.95f)
                        {
                            var heightDiff = 0f;
                            // Checks whether the next row still fits below the current holder with
                            // a 0.1 gap.
                            if (holder.transform.position.y - prevRowSizeY - aabbSize.y - 0.1f > 0)
                            {
                                // Adjust position height
                                heightDiff = planPos.y - holder.transform.position.y + prevRowSizeY + 0.1f;
                            }
                            else
                            {
                                // With no room below, the wall widens by one initial width along
                                // X. heightDiff stays 0, so the next holder starts a new column
                                // back at the top height.
                                wallNodeResized = true;
                                // Holder's too low: the wall item is too tall
                                // => increase wall height o_o back up, while not unpinning the others
                                wallNode.AssetLocalScale += Vector3.right;
                                wallNode.AssetTransform.localPosition += m_wallInitialSize.x * Vector3.right * 0.5f;
                                // Bounds mustn't be recalculated for spatial component to have updated info
                                if (prefabItem != null) prefabItem.RefreshBounds();
                                // When the wall expands, holders fit all new width as well so they can stay in place
                                planPos.x += m_wallInitialSize.x;
                            }
                            // Ready to next row!
                            prevRowSizeY = aabbSize.y;
                            holder = CreatePrefabItem("Holder", wallNode, planPos + Vector3.down * heightDiff);
                            m_holders.Add(holder.transform);
                            snapCollider = holder.GetComponentInChildren<AxisSnapCollider>();
                            currRowSizeZ = 0;
                        }
                        currRowSizeZ += aabbSize.z;

                        // Snap on parent holder, *then* set parent in order to get the culling right and out of the slab, but...
                        item.transform.position = holder.transform.position + new Vector3(0, 0, m_holderLength * 0.5f - currRowSizeZ);
                        snapCollider.TrySnap(item);
                        // ... set on parent to get the culling right, which means you *don't* move it around
                        item.Parent = holder;

                        item.UpdateBounds(true, false);
                    }
                    else // There's no variant for wall shape and the item cannot hang on a single hook, so must be placed on slab
                    {
                        // This slab is created once, only when the first item that cannot hang
                        // turns up.
                        if (slabNodeForTop == null)
                        {
                            slabNodeForTop = CreatePrefabItem("Slab", SceneManager.GetInstance().GetRootNode(),
                                wallNode.transform.position);
                            // Will be deleted if unused
                            m_createdNodes.Add(slabNodeForTop);
                        }
                        
                        items[itemIndex].Parent = slabNodeForTop;
                        
                        items[itemIndex].transform.position = slabNodeForTop.transform.position + new Vector3(0, m_slabInitialSize.y, 0);
                        // Shift it right in case the added item is wider than the slab
                        float xShift = items[itemIndex].GetExtents().x - m_slabInitialSize.x * 0.5f;
                        if (xShift > 0)
                        {
                            items[itemIndex].transform.Translate(new Vector3(xShift + 0.01f, 0, 0));
                        }
                        
                        // Make sure multi-shape items stored in the slab show the slab variant
                        if (mshapeItem != null && mshapeItem.HasAVariantForShape(ShapeType.Laid))
                        {
                            mshapeItem.SetVariant(ShapeType.Laid, slabNodeForTop, "0");
                        }
                    }
                    prevFolderId = item.Model.GetExternalId();
                    prevItemIdxInThisFolder = itemIndex;
                }
                r++;
            }

            // No item was hung, so the wall is taken out of m_createdNodes and destroyed.
            if (prevRowSizeY == 0)
            {
                // If there are no multishape item to stick on the holder, delete the wall!
                m_createdNodes.Remove(wallNode);
                wallNode.IsDeleted = true;
                wallNode.DestroyRecursively(false);
            }
            else 
            {
                // Fix wall height
                if (!wallNodeResized)
                {
                    // The newly created wall kept its initial height and the holder snapped some way below it,
                    // so that wall is taller than it needs to be -> reduce its height
                    float heightDiff = holder.transform.position.y - prevRowSizeY - 0.1f;
                    wallNode.transform.localPosition -= heightDiff * Vector3.up;
                    wallNode.AssetTransform.localPosition += heightDiff * Vector3.up;
                    // When the mesh for transparency is created it will have the right height
                    var wallAssetLocalScale = wallNode.AssetLocalScale;
                    var scaleMult = new Vector3(1, (m_wallInitialSize.y - heightDiff) / m_wallInitialSize.y, 1);
                    wallNode.AssetLocalScale = Vector3.Scale(wallAssetLocalScale, scaleMult);
                }

                RecenterAssetTransform(wallNode);
                
                // X dimension change affects the root node in spatial
                // Refresh must take place *after* the root node's AABB is updated
                if (prefabItem != null) prefabItem.RefreshBounds();
                // Recalc the hierarchy AABB
                wallNode.UpdateBoundsFull();
            }

            // Should there be decorations to lay out on a slab
            if (slabNodeForTop != null)
            {
                // The slab is placed only after the wall is final, so its free spot takes the
                // finished wall into account.
                slabNodeForTop.transform.position = FindFreeSpotInFront(0.5f, slabNodeForTop);
                PlaceOnSlab(slabNodeForTop);
            }
        }

        /// <summary>
        /// The position handle to this node always has to stay at the bottom right corner, so move it back in place
        /// after all children have been moved
        /// </summary>
        /// <param name="root">The slab, holder or wall to center at the position handle</param>
        private void RecenterAssetTransform(InternalItem root)
        {
            // Move all items around the zero coordinates
            GameObject holding = new GameObject("temp_"+root.name);
            holding.transform.position = root.transform.position;
            while (root.transform.childCount > 0)
            {
                root.transform.GetChild(0).SetParent(holding.transform, true);
            }
            
            // Recenter asset
            root.transform.position += root.AssetTransform.localPosition;

            // Move the children to the correct place, then delete the stand-in parent
            while (holding.transform.childCount > 0)
            {
                holding.transform.GetChild(0).SetParent(root.transform, true);
            }
            // The offset now lives on the root, so the mesh's own offset is cleared.
            root.AssetTransform.localPosition = Vector3.zero;
            GameObject.Destroy(holding);
        }

        private void IncreaseSlabWidth(Node slabNode, float missingWidth)
        {
            // How much will it shift on each scaling? Slab is that wide * scaling factor and moves by half of that width
            int incs = 1;
            for (; incs * m_slabInitialSize.x < missingWidth; incs++);
            
            // Longer the slab gets alongside the x axis
            slabNode.AssetLocalScale += Vector3.right * incs;
            // Slab mesh is anchored at mesh center, so its mesh must be shifted back to start at the local zero
            slabNode.AssetTransform.localPosition += m_slabInitialSize.x * Vector3.right * 0.5f * incs;
            // All other elements will follow when the AABB gets recomputed

            // Refresh the pickable's bounds: needed by spatial - the container Node bounds are not used for culling
            var pickable = slabNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                // Refreshes slab pickable node's bounds , which are its AABB in its spatial component in CullingManager
                pickable.RefreshBounds();
            }
        }

        /// <summary>
        /// InternalNodes don't use AABB for mesh scaling, so we have to scale it manually. It is scaled symmetrically in
        /// relation to the existing content.
        /// </summary>
        private void AdjustSlabDepth(Node slabNode, float itemsSizeZ)
        {
            // Example: slab depth 2.0 and rows 1.4 deep give a Z scale factor of 0.7. The mesh
            // moves 0.3 along -Z and the node moves 0.6 along +Z.
            float slabSizeZ = slabNode.GetExtents().z * 2;
            
            // Quite the arcane way of setting up the mesh scale: get the current scale of slab node, then everything
            // after the current itemsSizeZ, scale it - all scales on the the same mesh are cumulative!
            // This is not exactly the same as changing the localScale: this one also affects the contributions
            Vector3 prevLocalScale = slabNode.AssetLocalScale;
            Vector3 newLocalScale = new Vector3(1, 1, itemsSizeZ / slabSizeZ);
            slabNode.AssetLocalScale = Vector3.Scale(prevLocalScale, newLocalScale);
            
            slabNode.AssetTransform.localPosition -= (slabSizeZ - itemsSizeZ) * 0.5f * Vector3.forward;
            slabNode.transform.position += (slabSizeZ - itemsSizeZ) * Vector3.forward;
        }

        private static Vector3 FindFreeSpotInFront(float distance, Node nodeToFit = null)
        {
            var aabb = new AABB();
            List<Node> children = SceneManager.GetInstance().GetRootNode().Children;
            
            // No other kids - put it at the origin
            if (children == null || children.Count == 0 ||
                children.Count == 1 &&  children[0] == nodeToFit)
            {
                return Vector3.zero;
            }
            
            for (int i = 0; i < children.Count; ++i)
            {
                var child = children[i];
                if (child.m_id >= 0 && child.IsVisible && child != nodeToFit)
                {
                    aabb.Encapsulate(child.HierarchyAABB);
                }
            }
            
            Vector3 pos = aabb.Center - (aabb.Extents.z + distance) * Vector3.forward;
            // In case we also need to place a node on it, take its bounds to account for that counted in
            if (nodeToFit != null)
            {
                // Half the node's own depth is subtracted so its far face, not its center, keeps
                // the given distance.
                pos -= nodeToFit.HierarchyAABB.Extents.z * Vector3.forward;
            }
            
            pos.y = 0;
            pos.x = 0;
            if (pos.z > 0)
            {
                pos.z = 0;
            }
            return pos;
        }

        private static InternalItem CreatePrefabItem(string prefabName, Node parent, Vector3 position)
        {
            var go = new GameObject(prefabName);
            InternalItem item = go.AddComponent<InternalItem>();
            item.Parent = parent;
            item.Transform.position = position;
            item.Transform.rotation = Quaternion.identity;
            
            GameObject prefab = AssetManager.GetInstance().GetInternalPrefab(prefabName);
            prefab.transform.SetParent(item.transform, false);
            prefab.transform.localPosition = Vector3.zero;
            item.AssetTransform = prefab.transform;

            var model = new InternalItemModel();
            model.Init(prefabName, item.AssetLocalScale);
            // IsVisible is set true at the end; callers that want the node hidden switch it off
            // afterwards.
            item.Init(-2, model);
            item.SetUpAxis(UpAxisMapping.Up, false);

            // Fix overlap culling
            item.IsVisible = true;
            return item;
        }
        
        #endregion
        #region RedoUndoAction
        public string GetName()
        {
            return m_name;
        }
        
        public void OnDiscardFromRedoHistory()
        {
            m_requestedItems.Clear();
            m_createdNodes.Clear();
        }

        public void OnDiscardFromUndoHistory()
        {
            m_createdNodes.Clear();
            // Now that the custom structure has been deleted, remove the remaining references to it
            m_holders.Clear();
            m_currentParent = null;
            m_loadedItemsQuantities.Clear();
            m_totalItemsCount = 0;
            m_nbLoadedItems = 0;
            // Nothing to release, the scene has been saved
            m_requestedItems.Clear();
        }
        
        #endregion
        
        #region ISynchronizedCommand
        public bool IsDone()
        {
            return m_isDone;
        }
        #endregion

        #region Helpers
        
        private static int GetTotalItemsCount(List<ItemImportUtil.RequestedItem> requestedItems)
        {
            var itemsCount = 0;
            foreach (var reqItem in requestedItems)
            {
                // Completion waits for exactly this many OnSingleItemCreated calls.
                itemsCount += reqItem.quantity;
            }
            return itemsCount;
        }
        
        /// <summary>
        /// Create a dictionary with containing lists of item indexes by folder id, used for visual topological
        /// clustering
        /// </summary>
        /// <param name="items"> List of items to sort </param>
        /// <returns> Dictionary with key: folder id, value: list of indexes referring to items of that folder
        /// in the passed itemList </returns>
        private static Dictionary<string, List<int>> MapItemListIndexesByCategoryId(List<Item> items)
        {
            var itemsIndexByFolderIdMap = new Dictionary<string, List<int>>();
            var itemIndex = 0;
            
            foreach (var currItem in items)
            {
                // Items with no folder id all fall into the "-1" group.
                string folderId = "-1"; // UncategorizedFolderId
                if (currItem.Model?.LibEntry?.CatalogItem.FolderId != null)
                {
                    folderId = currItem.Model.LibEntry.CatalogItem.FolderId;
                }
                
                List<int> itemIndexesOfFolderCategory = null; 
                
                if (!itemsIndexByFolderIdMap.TryGetValue(folderId, out itemIndexesOfFolderCategory))
                {
                    itemIndexesOfFolderCategory = new List<int>();
                    itemsIndexByFolderIdMap.Add(folderId, itemIndexesOfFolderCategory);
                }
                
                // Set up future element index - we're enumerating, but this increment is the same outcome
                itemIndexesOfFolderCategory.Add(itemIndex++);
            }
            return itemsIndexByFolderIdMap;
        }
        
        /// <summary>Get item nodes, sort them by size (single axis) on given axis and returns full item reference.</summary>
        private static List<Item> SortAndOrderBySize(List<Node> nodes, int axis, bool ascending)
        {
            var filteredResult = nodes.Where(node => node is Item).ToList();
            // Secondary sorting by Catalog category Id - put same Ids side by side
            filteredResult = filteredResult.OrderBy(item => (item as Item).Model.GetExternalId()).ToList();
            // Now stably sort by size - different item quantities not matter
            MiscUtils.StableSortBySize(ref filteredResult, axis, ascending);
            
            return filteredResult.Cast<Item>().ToList();
        }

        #endregion
    }
}
