/*
 * Defines the contract that ItemSerializer reads to write an item. GetItemType names the XML
 * element, and the id, index and transform getters fill its attributes. IsValid and
 * ShouldSerialize together decide whether a metadata block is written. GetChildren or
 * GetVisibleChildren, depending on the writer mode, drives the recursion into child items.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Items
{
    public abstract class ISerializableItem
    {
        public abstract bool ShouldSerialize();
        public abstract bool IsValid();
        public abstract string GetItemType();
        public abstract string GetInternalId();
        public abstract string GetExternalId();
        public abstract string GetIndex();
        public abstract string GetTranslate();
        public abstract string GetRotate();
        public abstract string GetScale();
        public abstract List<ISerializableItem> GetChildren(bool appendDeletedNodes);
        public abstract List<ISerializableItem> GetVisibleChildren();
        public abstract int GetItemHierarchyCount();
        public abstract int GetVisibleItemHierarchyCount();
    }
}
