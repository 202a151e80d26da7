/*
 * Writes a tree of items as nested XML elements. Each element is named by the item's type and
 * carries id, index and transform attributes, optional furniture and shelf attributes, and a
 * visibleInExports flag for ItemModel instances. When the item is valid and wants it, a "metadata"
 * child is added through one XmlSerializer shared by all instances. Children follow in a
 * "children" element, handled by recursive calls. The writer mode picks which children are written
 * and whether models are marked as composite parts while their metadata is written.
 */
using UnityEngine;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Scene.FurnitureLocator;
using LORREDOR.Displayer.Scene.Writer.Unity;
using System.Xml.Serialization;
using System;
using System.Xml;

namespace LORREDOR.Displayer.Items
{
    public class ItemSerializer
    {
        public SceneWriter.Mode m_mode;
        private FurnitureShelfItemsInfoRegistry _furnitureShelfItemsInfoRegistry = null;

        /// <summary>
        /// These statics are shared by every ItemSerializer and built once by the first
        /// constructor, because creating an XmlSerializer is costly.
        /// </summary>
        private static XmlSerializer s_metadataSerializer;
        private static XmlSerializerNamespaces s_emptyNamespaces;
        private static ItemMetadata s_itemMetadata;

        public ItemSerializer(SceneWriter.Mode mode, FurnitureShelfItemsInfoRegistry furnitureShelfItemsInfoRegistry)
        {
            m_mode = mode;
            _furnitureShelfItemsInfoRegistry = furnitureShelfItemsInfoRegistry;

            if (s_metadataSerializer == null)
            {
                s_metadataSerializer = new XmlSerializer(typeof(ItemMetadata));
                s_emptyNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // xmlns:xsi and xmlns:xsd declarations to each metadata element.
                s_emptyNamespaces.Add(string.Empty, string.Empty);
                // One metadata instance is reused for every call, and its model slot is
                // overwritten each time, so serializations must run one at a time.
                s_itemMetadata = new ItemMetadata();
            }
        }

        /// <summary>
        /// Writes the opening tag and the attributes in a fixed order, then the optional metadata,
        /// then the children, and closes the element last so the children nest inside it. The
        /// writer must be at a position where an element can start.
        /// </summary>
        public int SerializeItem(ISerializableItem item, XmlWriter writer)
        {
            // A null item is logged and writes nothing, so a null entry in a child list is skipped
            // while the rest are still written.
            if (item == null)
            {
                Logger.LogError("Item model is undefined!\n");
                return 0;
            }

            int itemErrorCount = 0;

            writer.WriteStartElement(item.GetItemType());

            writer.WriteStartAttribute("internalId");
            writer.WriteString(item.GetInternalId());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("externalId");
            writer.WriteString(item.GetExternalId());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("index");
            writer.WriteString(item.GetIndex());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("translate");
            writer.WriteString(item.GetTranslate());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("rotate");
            writer.WriteString(item.GetRotate());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("scale");
            writer.WriteString(item.GetScale());
            writer.WriteEndAttribute();

            // The furniture and shelf attributes appear only when a registry was given.
            // furnitureId is written as returned, while shelfIndex and shelfOrder are converted
            // with ToString.
            if (_furnitureShelfItemsInfoRegistry != null)
            {
                var furnitureId = _furnitureShelfItemsInfoRegistry.GetItemFurnitureInternalId(item.GetInternalId());
                writer.WriteStartAttribute("furnitureId");
                writer.WriteString(furnitureId);
                writer.WriteEndAttribute();

                var shelfIndex = _furnitureShelfItemsInfoRegistry.GetItemShelfIndex(item.GetInternalId());
                writer.WriteStartAttribute("shelfIndex");
                writer.WriteString(shelfIndex.ToString());
                writer.WriteEndAttribute();

                var shelfOrder = _furnitureShelfItemsInfoRegistry.GetItemShelfOrder(item.GetInternalId());
                writer.WriteStartAttribute("shelfOrder");
                writer.WriteString(shelfOrder.ToString());
                writer.WriteEndAttribute();
            }

            var itemModel = item as ItemModel;
            if (itemModel != null)
            {
                writer.WriteStartAttribute("visibleInExports");
                // bool.ToString gives "True" or "False", and lowering it gives the XML boolean
                // form "true" or "false".
                writer.WriteString(itemModel.VisibleInExports.ToString().ToLower());
                writer.WriteEndAttribute();
            }

            // Without both checks passing, the element carries only attributes and children.
            if (item.IsValid() && item.ShouldSerialize())
            {
                // In both composite modes, an ItemModel is flagged as a composite part only while
                // its metadata is serialized, and its previous flag is put back afterwards.
                var isExportMode = m_mode == SceneWriter.Mode.ExportComposite || m_mode == SceneWriter.Mode.SaveComposite;
                var initialIsCompositePart = false;
                if (itemModel != null && isExportMode)
                {
                    initialIsCompositePart = itemModel.IsCompositePart;
                    itemModel.IsCompositePart = true;
                }
                // A serialization failure is logged and not rethrown, so the flag restore below
                // still runs and the children are still written.
                try
                {
                    s_itemMetadata.metadata3D.Model = item;
                    s_metadataSerializer.Serialize(writer, s_itemMetadata, s_emptyNamespaces);
                }
                catch (Exception ex)
                {
                    Logger.LogError("ItemSerializer.SerializeItem exception :\n" + ex);
                }
                if (itemModel != null && isExportMode)
                {
                    itemModel.IsCompositePart = initialIsCompositePart;
                }
            }

            List <ISerializableItem> children = null;
            // ExportComposite writes only visible children; every other mode passes false to
            // GetChildren.
            if (m_mode == SceneWriter.Mode.ExportComposite)
            {
                children = item.GetVisibleChildren();
            }
            else
            {
                children = item.GetChildren(false);
            }

            // The null-conditional makes a null list compare false, so the "children" element is
            // omitted for null as well as empty lists.
            if (children?.Count > 0)
            {
                writer.WriteStartElement("children");
                for (int i = 0; i < children.Count; i++)
                {
                    itemErrorCount += SerializeItem(children[i], writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            return itemErrorCount;
        }
    }
}
