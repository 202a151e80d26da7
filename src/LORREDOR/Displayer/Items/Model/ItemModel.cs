/*
 * Per-item data holder that links a scene Item to its catalog lib entry and maps its editable
 * state to and from XML attributes. Runtime state lives in protected fields behind XmlIgnore
 * properties. The string properties prefixed with s carry the XML form: their getters return null
 * when the attribute should be left out, mostly at the default value, and their setters parse
 * non-empty text back into the fields. ShouldSerialize is true as soon as any of these getters
 * yields text. The other overrides derive the type, ids, transform strings, children and item
 * counts from the linked Item and LibEntry, so Item must be set before they run.
 */
using UnityEngine;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using LORREDOR.Utils;
using LORREDOR.Displayer.Resources;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class ItemModel : ISerializableItem
    {
        // Properties

        protected Item m_item;
        [XmlIgnore]
        public Item Item
        {
            get { return m_item; }
            set { m_item = value; }
        }

        protected LibEntry m_libEntry;
        [XmlIgnore]
        public LibEntry LibEntry
        {
            get { return m_libEntry; }
            set { m_libEntry = value; }
        }

        protected Vector3 m_stockSize;
        [XmlIgnore]
        public Vector3 StockSize
        {
            get { return m_stockSize; }
            set { m_stockSize = value; }
        }

        [XmlIgnore]
        public bool HasStock
        {
            // Each axis is truncated to int before the test. A stock size of (1.9, 1, 1) therefore
            // does not count as stock, while (2, 1, 1) does, and the default zero size never
            // counts.
            get { return ((int)StockSize.x > 1 || (int)StockSize.y > 1 || (int)StockSize.z > 1); }
        }

        protected DropSnapType m_dropSnapType;
        [XmlIgnore]
        public DropSnapType DropSnapType
        {
            get { return m_dropSnapType; }
            set { m_dropSnapType = value; }
        }

        protected UpAxisMapping m_upAxisMapping;
        [XmlIgnore]
        public UpAxisMapping UpAxisMapping
        {
            get { return m_upAxisMapping; }
            set { m_upAxisMapping = value; }
        }

        protected Vector3 m_positionOffset;
        [XmlIgnore]
        public Vector3 PositionOffset
        {
            get { return m_positionOffset; }
            set { m_positionOffset = value; }
        }

        [XmlIgnore]
        public string TopmostCompositeRootExternalId
        {
            get;
            set;
        }

        protected bool m_isCompositePart;
        [XmlIgnore]
        public bool IsCompositePart
        {
            get { return m_isCompositePart; }
            set { m_isCompositePart = value; }
        }

        protected bool m_isCompositePartSetFromDocument;
        [XmlIgnore]
        public bool IsCompositePartSetFromDocument
        {
            // Only a successful parse in the sIsCompositePart setter raises this flag, apart from
            // CopyFrom. SetCompositePart leaves it unchanged.
            get { return m_isCompositePartSetFromDocument; }
        }

        protected NodeReference m_compositeRoot;
        [XmlIgnore]
        public NodeReference CompositeRootRef
        {
            get { return m_compositeRoot; }
        }

        [XmlIgnore]
        public Node CompositeRootNode
        {
            get { return m_compositeRoot != null ? m_compositeRoot.Node : null; }
        }

        /// <summary>
        /// The flag and the root are set together. Passing a null root makes CompositeRootNode
        /// return null.
        /// </summary>
        public void SetCompositePart(bool isCompositePart, NodeReference compositeRoot)
        {
            m_isCompositePart = isCompositePart;
            m_compositeRoot = compositeRoot;
        }

        protected bool m_isLocked;
        [XmlIgnore]
        public bool IsLocked
        {
            get { return m_isLocked; }
            set { m_isLocked = value; }
        }

        protected bool m_isVisible;
        [XmlIgnore]
        public bool IsVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }

        protected bool m_isDeleted;
        [XmlIgnore]
        public bool IsDeleted
        {
            get { return m_isDeleted; }
            set { m_isDeleted = value; }
        }

        /// <summary>
        /// This flag is not written to XML by this class. It defaults to true and is carried over
        /// by CopyFrom.
        /// </summary>
        private bool m_visibleInExports;
        [XmlIgnore]
        public virtual bool VisibleInExports
        {
            get { return m_visibleInExports; }
            set { m_visibleInExports = value; }
        }

        [XmlAttribute("isCompositePart")]
        public string sIsCompositePart
        {
            get
            {
                // Serialize isCompositePart only if the item is not a composite part while its parent is a composite or a composite part
                if (!m_isCompositePart)
                {
                    // This reads m_item.Parent, so Item must be assigned before this getter runs,
                    // including when ShouldSerialize calls it.
                    if (m_item.Parent is Composite3dItem || (m_item.Parent is Item && (m_item.Parent as Item).Model.IsCompositePart))
                    {
                        return "false";
                    }
                }

                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // bool.TryParse ignores case and surrounding whitespace and writes straight
                    // into m_isCompositePart.
                    bool isParsed = bool.TryParse(value, out m_isCompositePart);
                    if (isParsed)
                    {
                        // Records that the value came from a parsed attribute;
                        // IsCompositePartSetFromDocument exposes this.
                        m_isCompositePartSetFromDocument = true;
                    }
                    else
                    {
                        Logger.LogError("Unable to parse isCompositePart attribute from string : " + value + "\n");
                        m_isCompositePart = false;
                    }
                }
            }
        }

        [XmlAttribute("dropSnapType")]
        public string sDropSnapType
        {
            // The Default value is omitted. Other values are written by enum name, and the setter
            // expects that name back; Enum.Parse throws on an unknown name instead of logging.
            get { return DropSnapType == DropSnapType.Default ? null : DropSnapType.ToString(); }
            set { if (!string.IsNullOrEmpty(value)) { DropSnapType = (DropSnapType)Enum.Parse(typeof(DropSnapType), value); } }
        }

        [XmlAttribute("upAxisMapping")]
        public string sUpAxisMapping
        {
            // Up is the axis mapping that is left out of the XML.
            get { return UpAxisMapping == UpAxisMapping.Up ? null : UpAxisMapping.ToString(); }
            set { if (!string.IsNullOrEmpty(value)) { UpAxisMapping = (UpAxisMapping)Enum.Parse(typeof(UpAxisMapping), value); } }
        }

        [XmlAttribute("positionOffset")]
        public string sPositionOffset
        {
            // Unity's Vector3 equality is approximate, so an offset within about 1e-5 of zero is
            // also left out.
            get { return PositionOffset == Vector3.zero ? null : VectorUtils.VectorToString(PositionOffset); }
            set { if (!string.IsNullOrEmpty(value)) { PositionOffset = VectorUtils.ParseVector3(value); } }
        }

        [XmlAttribute("stock")]
        public string sStockSize // deprecated
        {
            // The getter always returns null, so a stock attribute is read when present but never
            // written.
            get { return null; }
            set { if (!string.IsNullOrEmpty(value)) { StockSize = VectorUtils.ParseVector3(value); } }
        }

        [XmlAttribute("isLocked")]
        public string sIsLocked
        {
            // Only true is written, because false is the omitted default.
            get { return m_isLocked == false ? null : "true"; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // When parsing fails, the lock flag is forced to false after the error is
                    // logged.
                    bool isParsed = bool.TryParse(value, out m_isLocked);
                    if (!isParsed)
                    {
                        Logger.LogError("Unable to parse isLocked attribute from string : " + value + "\n");
                        m_isLocked = false;
                    }
                }
            }
        }

        [XmlAttribute("isVisible")]
        public string sIsVisible
        {
            // Visibility is read from the live Item, not from m_isVisible. A hidden item writes
            // "false", while a visible item, or a model with no Item, writes nothing.
            get { return (m_item != null && !m_item.IsVisible) ? "false" : null; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A parsed value is stored and also pushed to the Item when one is attached.
                    // If no Item is attached yet, only m_isVisible keeps the value.
                    bool isParsed = bool.TryParse(value, out m_isVisible);
                    if (isParsed)
                    {
                        if (m_item != null)
                        {
                            m_item.IsVisible = m_isVisible;
                        }
                    }
                    else
                    {
                        Logger.LogError("Unable to parse isVisible attribute from string : " + value + "\n");
                    }
                }
            }
        }

        // Constructor - Destructor

        public ItemModel()
        {
            // Init attributes with default values

            m_item = null;
            // These defaults match the values the attribute getters leave out, such as the Default
            // snap type, the Up mapping, a zero offset and unlocked.
            m_libEntry = null;
            m_stockSize = Vector3.zero;
            m_dropSnapType = DropSnapType.Default;
            m_upAxisMapping = UpAxisMapping.Up;
            m_positionOffset = Vector3.zero;
            m_isCompositePart = false;
            m_isCompositePartSetFromDocument = false;
            m_compositeRoot = null;
            m_isLocked = false;
            m_isVisible = true;
            m_isDeleted = false;
            m_visibleInExports = true;
        }

        public ItemModel(ItemModel model)
        {
            // The copy constructor delegates to CopyFrom, so both use a single list of fields.
            CopyFrom(model);
        }

        public void CopyFrom(ItemModel model)
        {
            // Item, LibEntry and the composite root are shared with the source model, not
            // duplicated; only the value fields become independent copies.
            m_item = model.m_item;
            m_libEntry = model.m_libEntry;

            m_stockSize = model.m_stockSize;

            m_dropSnapType = model.m_dropSnapType;

            m_upAxisMapping = model.m_upAxisMapping;

            m_positionOffset = model.m_positionOffset;

            m_isCompositePart = model.m_isCompositePart;
            m_isCompositePartSetFromDocument = model.m_isCompositePartSetFromDocument;
            m_compositeRoot = model.m_compositeRoot;

            m_isLocked = model.m_isLocked;

            m_isVisible = model.m_isVisible;
            m_isDeleted = model.m_isDeleted;
            m_visibleInExports = model.m_visibleInExports;
        }

        // Methods

        public virtual Vector3 GetNodeLocalScale()
        {
            // Items that are not scalable, or that have no asset transform, always report unit
            // scale.
            if (!m_item.IsScalable || m_item.AssetTransform == null)
            {
                return Vector3.one;
            }

            Vector3 localScale = m_item.AssetLocalScale;

            // With a lib entry, each axis becomes the measured model size divided by the catalog
            // size. For example, a model measuring 2 along x against a catalog width of 0.5 gives
            // an x scale of 4. Axes whose catalog size is at or below Mathf.Epsilon keep the
            // asset's local scale.
            if (m_libEntry != null)
            {
                bool isVisible = m_item.IsVisible;

                // A hidden item is shown only for the bounds measurement and hidden again right
                // after, so its visibility ends up as it was.
                if (!isVisible)
                {
                    m_item.IsVisible = true;
                }

                Bounds initialModelBounds = MiscUtils.GetHierarchicalBounds(m_item.AssetTransform);
                Vector3 initialModelSize = initialModelBounds.size;

                if (!isVisible)
                {
                    m_item.IsVisible = false;
                }

                Vector3 catalogItemSize = m_libEntry.CatalogItem.Size;
                if (catalogItemSize.x > Mathf.Epsilon)
                {
                    localScale.x = initialModelSize.x / catalogItemSize.x;
                }
                if (catalogItemSize.y > Mathf.Epsilon)
                {
                    localScale.y = initialModelSize.y / catalogItemSize.y;
                }
                if (catalogItemSize.z > Mathf.Epsilon)
                {
                    localScale.z = initialModelSize.z / catalogItemSize.z;
                }
            }

            return localScale;
        }

        public override bool ShouldSerialize()
        {
            // Any attribute getter that returns text makes the model worth writing. Two of these
            // getters read Item, so Item must be set before this call.
            if (sIsCompositePart != null ||
                sDropSnapType != null ||
                sUpAxisMapping != null ||
                sPositionOffset != null ||
                sStockSize != null ||
                sIsLocked != null ||
                sIsVisible != null)
            {
                return true;
            }

            return false;
        }

        public override bool IsValid()
        {
            // The model is invalid when there is no lib entry or its catalog type is null or
            // empty. The log names the item id, or "undefined" when no Item is set.
            if (m_libEntry == null || string.IsNullOrEmpty(m_libEntry.CatalogItem.Type))
            {
                Logger.LogError("Item : " + (m_item != null ? m_item.m_id.ToString() : "undefined") + " model is invalid!\n", m_item);
                return false;
            }

            return true;
        }

        public override string GetItemType()
        {
            // Deduct type from item lib entry (catalog item)
            if (m_libEntry != null)
            {
                string type = m_libEntry.CatalogItem.Type;
                // Only the first character is uppercased, so "product" becomes "Product".
                return char.ToUpper(type[0]) + type.Substring(1);
            }
            else
            {
                Logger.LogWarning("No type found for item : " + m_item.m_id + "\n", m_item);
                // "Product" is the fallback type when no lib entry is attached; it is returned
                // after a warning.
                return "Product";
            }
        }

        public override string GetInternalId()
        {
            // Serialize item's internal id (node id)
            return m_item.m_id.ToString();
        }

        public override string GetExternalId()
        {
            // Deduct id from item lib entry (catalog item)
            if (m_libEntry != null)
            {
                // A null catalog id becomes an empty string, whereas a missing lib entry gives
                // "-1".
                return m_libEntry.CatalogItem.Id ?? string.Empty;
            }
            else
            {
                Logger.LogWarning("No external id found for item : " + m_item.m_id + "\n", m_item);
                return "-1";
            }
        }

        public override string GetTranslate()
        {
            // Serialize item transform local position
            return VectorUtils.VectorToString(m_item.Transform.localPosition);
        }

        public override string GetRotate()
        {
            // Serialize item transform local rotation
            return VectorUtils.VectorToString(m_item.Transform.localRotation.eulerAngles);
        }

        /// <summary>
        /// The scale comes from GetNodeLocalScale rather than the transform, so it is expressed
        /// relative to the catalog size whenever a lib entry exists.
        /// </summary>
        public override string GetScale()
        {
            // Serialize item transform local scale
            return VectorUtils.VectorToString(GetNodeLocalScale());
        }

        public override List<ISerializableItem> GetChildren(bool appendDeletedNodes)
        {
            // This walks AllChildren rather than Children. Deleted children are kept only when
            // appendDeletedNodes is true, and children that are not Items are skipped either way.
            List<Node> localChildren = m_item.AllChildren;
            List<ISerializableItem> serializableChildren = new List<ISerializableItem>();

            for (int childIndex = 0; childIndex < localChildren.Count; childIndex++)
            {
                Node child = localChildren[childIndex];

                if (child != null && (!child.IsDeleted || appendDeletedNodes))
                {
                    Item childItem = child as Item;
                    if (childItem != null)
                    {
                        serializableChildren.Add(childItem.Model);
                    }
                }
            }

            return serializableChildren;
        }

        public override List<ISerializableItem> GetVisibleChildren()
        {
            // Serialize item children
            List<Node> localChildren = m_item.Children;
            // This walks Children and always drops deleted nodes and nodes that are not Items.
            List<ISerializableItem> serializableChildren = new List<ISerializableItem>();

            for (int childIndex = 0; childIndex < localChildren.Count; childIndex++)
            {
                Node child = localChildren[childIndex];

                if (child != null && !child.IsDeleted)
                {
                    Item childItem = child as Item;
                    if (childItem != null)
                    {
                        serializableChildren.Add(childItem.Model);
                    }
                }
            }

            return serializableChildren;
        }

        public override int GetItemHierarchyCount()
        {
            // Serialize number of 3D objects in item hierarchy
            if (m_item == null)
            {
                return 1;
            }

            int itemCount = 0;
            // The SceneManager accumulates into itemCount, which starts at zero.
            // GetVisibleItemHierarchyCount counts through the Item instead and passes one more
            // flag.
            SceneManager.GetInstance().GetItemsCount(m_item, ref itemCount, false, true);

            return itemCount;
        }

        public override int GetVisibleItemHierarchyCount()
        {
            // Serialize number of visible 3D objects in item hierarchy
            if (m_item == null)
            {
                // Without an Item, the visible count also defaults to 1.
                return 1;
            }

            int itemCount = 0;
            m_item.GetItemsCountRecursive(ref itemCount, false, true, true);

            return itemCount;
        }

        public override string GetIndex()
        {
            // "-1" is returned as the index for every model of this class.
            return "-1";
        }
    }
}
