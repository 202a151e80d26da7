/*
 * Loads the element at the scene document reader's current position into an XmlDocument, then
 * walks its child elements recursively and builds, for each one, a GameObject with an Item
 * component under the root item or the scene root node. Each element's attributes give its id,
 * placement and scale. An optional "metadata" child is deserialized into a model that, with the
 * element name, picks the item class, and a "children" child is read the same way beneath it. A
 * composite root reference is passed down the recursion to mark composite parts. A failed item
 * makes Read return false, but its siblings are still read.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads the items of a scene document (the "children" element written by ItemsWriter / ItemSerializer)
    /// and creates them in the scene under the root item (or the scene root node).
    /// Catalog items are created as DummyLibItem that load their library entry and become the final item,
    /// 2D guidelines as G2dItem, internal items and modeled points of sale directly.
    /// </summary>
    public class ItemsReader : ISceneReaderComponent
    {
        /// <summary>
        /// An element with exactly this name, compared case-sensitively, becomes a G2dItem even
        /// without metadata, unless its metadata model is a point-of-sale or internal model.
        /// </summary>
        private const string GUIDELINE_TYPE = "Guideline";
        /// <summary>
        /// An element with this name but without a modeled point-of-sale model is logged and
        /// dropped instead of becoming a DummyLibItem.
        /// </summary>
        private const string MODELED_POS_TYPE = "ModeledPointOfSale";

        /// <summary>
        /// Static and built on the first metadata element, then reused by every reader instance.
        /// </summary>
        private static XmlSerializer s_metadataSerializer;

        /// <summary>
        /// Null means items go under the scene root node; a Composite3dItem or a composite part
        /// here makes the read items parts of a composite.
        /// </summary>
        private Item m_rootItem;
        /// <summary>
        /// Added to the position of top-level items only, and not when the root item is a
        /// composite.
        /// </summary>
        private Vector3 m_localPosition;
        /// <summary>
        /// Never reset after construction, so a second Read call adds to the previous count.
        /// </summary>
        private int m_readItemCount;

        /// <summary>
        /// Number of read items that will be counted as loaded by the scene manager (composites and composite parts excluded)
        /// </summary>
        public int ReadItemCount
        {
            get { return m_readItemCount; }
        }

        public ItemsReader(Item rootItem, Vector3 localPosition)
        {
            m_rootItem = rootItem;
            m_localPosition = localPosition;
            m_readItemCount = 0;
        }

        /// <summary>
        /// Returns false if loading fails or there is no root node; otherwise true only if every
        /// item, at every depth, was read.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            XmlDocument document = new XmlDocument();
            // External resources such as DTDs are not fetched while loading.
            document.XmlResolver = null;
            try
            {
                // ReadSubtree limits reading to the current element; disposing the subreader
                // leaves the outer reader on that element's end, where the next reader component
                // continues.
                using (XmlReader subtreeReader = sceneDocument.Reader.ReadSubtree())
                {
                    document.Load(subtreeReader);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in ItemsReader :\n" + e);
                return false;
            }

            // A given root item is itself the parent node; otherwise items hang under the scene
            // manager's root node.
            Node rootNode = m_rootItem != null ? m_rootItem : SceneManager.GetInstance().GetRootNode();
            // An empty subtree has no DocumentElement and is reported like a missing root node.
            if (rootNode == null || document.DocumentElement == null)
            {
                Logger.LogError("Unable to read scene items as root node is undefined!\n");
                return false;
            }

            // The topmost composite that top-level items belong to: the root item if it is a
            // Composite3dItem, else the composite its model is part of, else null.
            NodeReference compositeRoot = null;
            if (m_rootItem is Composite3dItem)
            {
                compositeRoot = m_rootItem.Reference;
            }
            else if (m_rootItem != null && m_rootItem.Model != null && m_rootItem.Model.IsCompositePart)
            {
                compositeRoot = m_rootItem.Model.CompositeRootRef;
            }

            bool success = true;
            // Non-element nodes such as whitespace and comments are skipped.
            foreach (XmlNode child in document.DocumentElement.ChildNodes)
            {
                XmlElement itemElement = child as XmlElement;
                if (itemElement != null && !ReadItem(itemElement, rootNode.Transform, true, compositeRoot))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// isRootChild marks direct children of the document element. compositeRoot is handed to
        /// SetCompositePart. GameObjects created before a failure are kept.
        /// </summary>
        private bool ReadItem(XmlElement itemElement, Transform parentTransform, bool isRootChild, NodeReference compositeRoot)
        {
            string type = itemElement.Name;
            string externalId = itemElement.GetAttribute("externalId");
            string index = itemElement.GetAttribute("index");

            // A missing or unparsable internalId becomes -1, which also names the GameObject.
            int internalId;
            if (!int.TryParse(itemElement.GetAttribute("internalId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out internalId))
            {
                internalId = -1;
            }

            // Scale is not applied to the transform; it is stored below as the model's AssetScale.
            Vector3 translate = ReadVector(itemElement, "translate", Vector3.zero);
            Vector3 rotate = ReadVector(itemElement, "rotate", Vector3.zero);
            Vector3 scale = ReadVector(itemElement, "scale", Vector3.one);

            ItemModel documentModel = null;
            XmlElement childrenElement = null;
            // Only direct children are looked at. If several metadata elements appear, the last
            // one wins.
            foreach (XmlNode child in itemElement.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                if (childElement.Name == "metadata")
                {
                    documentModel = ReadMetadata(childElement);
                }
                else if (childElement.Name == "children")
                {
                    childrenElement = childElement;
                }
            }

            // Either test alone marks the item as composite. The name test ignores case.
            bool isComposite = documentModel is Composite3dItemModel
                || string.Equals(type, ItemTypes.GetInstance().CompositeObject3D.Name, StringComparison.OrdinalIgnoreCase);

            GameObject itemObject = new GameObject(internalId.ToString());
            Transform itemTransform = itemObject.transform;
            // worldPositionStays is false, so the position and rotation set next are in the
            // parent's frame.
            itemTransform.SetParent(parentTransform, false);
            // Example: a top-level translate of (1,0,0) with an offset of (0,0,5) gives (1,0,5);
            // under a Composite3dItem root it stays (1,0,0).
            itemTransform.localPosition = isRootChild && !(m_rootItem is Composite3dItem) ? translate + m_localPosition : translate;   // a composite's parts: in the composite's own frame
            itemTransform.localRotation = Quaternion.Euler(rotate);

            ItemModel model;
            Item item;
            // The metadata model's type is tested before the element name, so a modeled point of
            // sale or internal item is built from its model whatever the name.
            if (documentModel is ModeledPointOfSaleItemModel)
            {
                model = documentModel;
                item = itemObject.AddComponent<ModeledPointOfSaleItem>();
            }
            else if (documentModel is InternalItemModel)
            {
                model = documentModel;
                item = itemObject.AddComponent<InternalItem>();
            }
            else if (type == GUIDELINE_TYPE)
            {
                // An existing G2dItemModel is reused; any other metadata model is copied into a
                // new one. The element's attributes then override its fields.
                G2dItemModel g2dModel = documentModel as G2dItemModel;
                if (g2dModel == null)
                {
                    g2dModel = documentModel != null ? new G2dItemModel(documentModel) : new G2dItemModel();
                }
                g2dModel.ExternalId = externalId;
                g2dModel.Index = string.IsNullOrEmpty(index) ? "0" : index;
                g2dModel.AssetScale = scale;
                g2dModel.ImportMode = false;
                g2dModel.SaveInSceneDocument = true;
                model = g2dModel;
                item = itemObject.AddComponent<G2dItem>();
            }
            else if (type == MODELED_POS_TYPE || type == "InternalItem")
            {
                // These names need their model from metadata. Without it the GameObject is
                // destroyed, its children are not read, and the item counts as failed.
                Logger.LogError("Unable to read item " + internalId + " of type " + type + " as its model is undefined!\n");
                UnityEngine.Object.Destroy(itemObject);
                return false;
            }
            else
            {
                // Every other type becomes a placeholder that loads its library entry; a missing
                // externalId becomes "-1".
                DummyLibItemModel dummyModel = documentModel != null ? new DummyLibItemModel(documentModel) : new DummyLibItemModel();
                dummyModel.ExternalId = string.IsNullOrEmpty(externalId) ? "-1" : externalId;
                dummyModel.AssetScale = scale;
                if (isComposite)
                {
                    dummyModel.IsKnownComposite3DItem = childrenElement != null;   // without its parts here, its source is loaded
                    // A composite without an external id, defaulted to "-1" just above, is flagged
                    // as a point of sale with opening.
                    dummyModel.IsPOSWithOpening = dummyModel.ExternalId == "-1";
                }
                model = dummyModel;
                item = itemObject.AddComponent<DummyLibItem>();
            }

            string visibleInExports = itemElement.GetAttribute("visibleInExports");
            bool isVisibleInExports;
            // Applied only when the attribute parses as a boolean; otherwise the model keeps its
            // own value.
            if (bool.TryParse(visibleInExports, out isVisibleInExports))
            {
                model.VisibleInExports = isVisibleInExports;
            }

            // Children of a composite (or of a composite part) are parts of the topmost composite, unless the document says otherwise
            if (compositeRoot != null)
            {
                // A model whose part flag was not read from the document becomes a part. One whose
                // document says it is not a part is given a null root.
                bool isCompositePart = !model.IsCompositePartSetFromDocument || model.IsCompositePart;
                model.SetCompositePart(isCompositePart, isCompositePart ? compositeRoot : null);
            }

            // Called after the model is complete, so the item starts with its final composite
            // state.
            item.Init(internalId, model);

            // Example: a composite holding three parts adds nothing to the count, while a plain
            // top-level item adds one.
            if (!model.IsCompositePart && !isComposite)
            {
                m_readItemCount++;
            }

            bool success = true;
            if (childrenElement != null)
            {
                // Nested composites keep the topmost root; only a composite with no inherited root
                // becomes the root for its own children.
                NodeReference childrenCompositeRoot = compositeRoot;
                if (childrenCompositeRoot == null && isComposite)
                {
                    childrenCompositeRoot = item.Reference;
                }

                foreach (XmlNode child in childrenElement.ChildNodes)
                {
                    XmlElement childElement = child as XmlElement;
                    // Children of an item that is neither a part nor a composite get no composite
                    // root. Children never get the local position offset.
                    if (childElement != null && !ReadItem(childElement, itemTransform, false, model.IsCompositePart || isComposite ? childrenCompositeRoot : null))
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Deserialization errors are logged and give null, so the item is built as if it had no
        /// metadata.
        /// </summary>
        private static ItemModel ReadMetadata(XmlElement metadataElement)
        {
            if (s_metadataSerializer == null)
            {
                s_metadataSerializer = new XmlSerializer(typeof(ItemMetadata));
            }

            try
            {
                // XmlNodeReader hands the already loaded element to the serializer without
                // re-parsing text.
                using (XmlNodeReader metadataReader = new XmlNodeReader(metadataElement))
                {
                    ItemMetadata metadata = s_metadataSerializer.Deserialize(metadataReader) as ItemMetadata;
                    if (metadata != null)
                    {
                        return metadata.metadata3D.Model as ItemModel;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deserializing item metadata :\n" + e);
            }

            return null;
        }

        /// <summary>
        /// A missing or empty attribute, or one that fails to parse with a FormatException, gives
        /// defaultValue.
        /// </summary>
        private static Vector3 ReadVector(XmlElement element, string attributeName, Vector3 defaultValue)
        {
            string value = element.GetAttribute(attributeName);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            try
            {
                return VectorUtils.ParseVector3(value);
            }
            catch (FormatException)
            {
                Logger.LogError("Unable to parse " + attributeName + " attribute from string : " + value + "\n");
                return defaultValue;
            }
        }
    }
}
