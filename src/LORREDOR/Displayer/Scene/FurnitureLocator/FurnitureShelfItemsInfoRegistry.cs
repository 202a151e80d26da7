using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    /// <summary>
    /// Associates informations about furnitures and shelves to items
    /// This registry will allow to retreive some informations during serialization without requiring to run a FurnitureLocator
    /// </summary>
    public class FurnitureShelfItemsInfoRegistry
    {
        /// <summary>
        /// Informations shelf and furniture an item is located on
        /// </summary>
        private struct ItemInfo
        {
            public string furnitureInternalId;
            public int shelfIndex;
            public int shelfOrder;

            /// <summary>
            /// Items placed directly on a furniture keep the default -1 shelf index and order; the
            /// getters also return -1 for unknown names.
            /// </summary>
            public ItemInfo(string furnitureInternalId, int shelfIndex = -1, int shelfOrder = -1)
            {
                this.furnitureInternalId = furnitureInternalId;
                this.shelfIndex = shelfIndex;
                this.shelfOrder = shelfOrder;
            }
        }

        // Nodes name keys
        private Dictionary<string, ItemInfo> _itemInfoByName = new Dictionary<string, ItemInfo>();

        /// <summary>
        /// Furniture nodes are registered first, then each shelf. Dictionary.Add throws on a
        /// duplicate node name. Registration for that furniture or shelf stops there, but entries
        /// already added stay. The error is logged and the next shelf is still processed.
        /// </summary>
        public FurnitureShelfItemsInfoRegistry(List<Furniture> furnitures)
        {
            foreach (Furniture furn in furnitures)
            {
                // A furniture whose root node is not an Item is skipped and contributes no
                // entries.
                Item rootNode = furn.RootNode as Item;
                if (rootNode == null)
                    continue;

                string furnId = rootNode.Model.GetInternalId();
                try
                {
                    AddItemsOnFurnitureInformations(furnId, furn.Nodes);
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message);
                }

                for (int idShelf = 0; idShelf < furn.Shelves.Count; idShelf++)
                {
                    List<Node> nodes = furn.Shelves[idShelf].GetSortedNodesHierarchy();
                    try
                    {
                        // Shelf order is the position in the sorted hierarchy list, so the first
                        // node after sorting gets order 0.
                        AddsItemsOnShelfInformations(furnId, idShelf, nodes);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e.Message);
                    }
                }
            }
        }

        private void AddsItemsOnShelfInformations(string furnitureId, int shelfIndex, List<Node> shelfNodes)
        {
            // An empty furniture id also throws ArgumentNullException; the constructor catches and
            // logs it.
            if (string.IsNullOrEmpty(furnitureId) || shelfNodes == null)
                throw new ArgumentNullException();

            for (int i = 0; i < shelfNodes.Count; i++)
                _itemInfoByName.Add(shelfNodes[i].name, new ItemInfo(furnitureId, shelfIndex, i));
        }

        private void AddItemsOnFurnitureInformations(string furnitureId, List<Node> furnitureNodes)
        {
            if (string.IsNullOrEmpty(furnitureId) || furnitureNodes == null)
                throw new ArgumentNullException();

            foreach (Node node in furnitureNodes)
                _itemInfoByName.Add(node.name, new ItemInfo(furnitureId));
        }

        /// <summary>
        /// Retreive furniture internal ID from an item ID
        /// </summary>
        /// <param name="id">Item ID</param>
        /// <returns>Furniture internal ID or "-1"</returns>
        public string GetItemFurnitureInternalId(string id)
        {
            ItemInfo itemInfo;
            // Keys are node names, so the id passed in must be the node name. A null id makes
            // TryGetValue throw ArgumentNullException.
            if (_itemInfoByName.TryGetValue(id, out itemInfo))
            {
                return itemInfo.furnitureInternalId;
            }
            // A string sentinel is used here, not null.
            return "-1";
        }

        /// <summary>
        /// Retreive shelf index from an item ID
        /// </summary>
        /// <param name="id">Item ID</param>
        /// <returns>Shelf index or -1</returns>
        public int GetItemShelfIndex(string id)
        {
            ItemInfo itemInfo;
            if (_itemInfoByName.TryGetValue(id, out itemInfo))
            {
                return itemInfo.shelfIndex;
            }
            return -1;
        }

        /// <summary>
        /// Retreive item order on shelf from this item id
        /// </summary>
        /// <param name="id">Item ID</param>
        /// <returns>Order on shelf or -1</returns>
        public int GetItemShelfOrder(string id)
        {
            ItemInfo itemInfo;
            if(_itemInfoByName.TryGetValue(id, out itemInfo))
            {
                return itemInfo.shelfOrder;
            }
            return -1;
        }
    }
}
