/*
 * Pairs a loaded Item with the list of nodes that came with it. A single item is wrapped into a
 * one-element list, and a given list has its first entry taken as the item.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Items
{
    public class ItemLoadInfo
    {
        public Item loadedItem;
        public List<Node> loadedNodes;

        public ItemLoadInfo(Item loadedItem)
        {
            this.loadedItem = loadedItem;
            if(loadedItem != null)
            {
                loadedNodes = new List<Node>{loadedItem};
            }
            else
            {
                loadedNodes = null;
            }
        }

        public ItemLoadInfo(List<Node> loadedNodes)
        {
            // A null or empty list gives a null item. Otherwise the first node is cast to Item,
            // which throws InvalidCastException when that node is not an Item.
            loadedItem = loadedNodes?.Count > 0 ? (Item)loadedNodes[0] : null;
            this.loadedNodes = loadedNodes;
        }
    }
}
