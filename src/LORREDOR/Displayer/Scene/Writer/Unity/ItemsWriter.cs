/*
 * Writes the scene's items inside one children element, in one of two modes. Composite export
 * serializes the given nodes, or the current selection when none were given, and counts hidden or
 * unserializable ones as errors. Every other mode serializes the given nodes or the root's
 * children and skips deleted ones silently. It gives the serializer a furniture/shelf registry and
 * can mirror each item into a DataSerializer hierarchy. Errors are counted rather than thrown, and
 * any count above zero makes Write return false.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Scene.FurnitureLocator;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class ItemsWriter : ISceneWriterComponent
    {
        SceneWriter.Mode m_mode;
        List<Node> m_nodesToWrite;
        /// <summary>
        /// Accumulates across the whole write and is reset only by the constructor, so a second
        /// Write on the same instance adds to the first count.
        /// </summary>
        int m_itemWriteErrorCount;
        public int ItemWriteErrorCount
        {
            get { return m_itemWriteErrorCount; }
        }

        /// <summary>
        /// A null node list means the source is chosen at write time, according to the mode.
        /// </summary>
        public ItemsWriter(SceneWriter.Mode mode, List<Node> nodesToWrite)
        {
            m_mode = mode;
            m_nodesToWrite = nodesToWrite;
            m_itemWriteErrorCount = 0;
        }
        public bool Write(XmlWriter writer, DataSerializer dataSerializer)
        {
            bool result = true;
            // The element is opened before either branch and closed after both, so it is emitted
            // even when no item gets written.
            writer.WriteStartElement("children");
            
            if(m_mode == SceneWriter.Mode.ExportComposite) //export for composite or others
            {
                // The fallback is stored in the field, so later writes with this instance reuse
                // the list captured now.
                if (m_nodesToWrite == null)
                    m_nodesToWrite = ManipulationsManager.GetInstance().SelectedNodes;

                // No shelf registry is passed in composite mode, so the serializer gets null for
                // furniture and shelf lookups.
                ItemSerializer itemSerializer = new ItemSerializer(m_mode, null);
                for (int childIndex = 0; childIndex < m_nodesToWrite.Count; childIndex++)
                {
                    if (m_nodesToWrite[childIndex] is Item item)
                    {
                        if (item.IsVisible)
                        {
                            ISerializableItem serializableItem = item.Model;
                            if(serializableItem != null)
                            {
                                int itemErrors = itemSerializer.SerializeItem(serializableItem, writer);
                                if (itemErrors > 0)
                                {
                                    Logger.LogError("Error on serialize selected item : " + item.m_id + "\n", item);
                                    m_itemWriteErrorCount += itemErrors;
                                }
                            }
                            else
                            {
                                Logger.LogError("ExportComposite mode, unable to serialize selected item : " + item.m_id + " as it is not serializable\n", item);
                                // The error total is passed by reference, so the helper updates it
                                // for this skipped item.
                                item.GetItemsCountRecursive(ref m_itemWriteErrorCount, false, true, true);
                            }
                        }
                        else
                        {
                            Logger.LogError("ExportComposite mode, unable to serialize selected item : " + item.m_id + " as it is not visible\n", item);
                            item.GetItemsCountRecursive(ref m_itemWriteErrorCount, false, true, true);
                        }
                    }
                    else
                    {
                        Logger.LogError("ExportComposite mode, selected item is undefined!\n");
                        m_itemWriteErrorCount++;
                    }
                }
            }
            else //export for other presentation
            {
                if (m_nodesToWrite == null)
                    m_nodesToWrite = SceneManager.GetInstance().GetRootNode().AllChildren;

                // The registry is rebuilt from the root on every write, so it reflects furniture
                // and shelf contents at this moment.
                List<Furniture> furnitures = Furniture.GetFurnitures(SceneManager.GetInstance().GetRootNode());
                FurnitureShelfItemsInfoRegistry itemInfo = new FurnitureShelfItemsInfoRegistry(furnitures);
                ItemSerializer itemSerializer = new ItemSerializer(m_mode, itemInfo);

                // The DataSerializer gets the same furniture list that the registry was built
                // from.
                if (dataSerializer != null)
                    dataSerializer.Furnitures = furnitures;

                for (int childIndex = 0; childIndex < m_nodesToWrite.Count; childIndex++)
                {
                    if(m_nodesToWrite[childIndex] is Item item)
                    {
                        // Deleted items are skipped without counting an error, unlike hidden items
                        // in composite mode.
                        if(!item.IsDeleted)
                        {
                            ISerializableItem serializableItem = item.Model;
                            if(serializableItem != null)
                            {
                                int itemErrors = itemSerializer.SerializeItem(serializableItem, writer);
                                if (itemErrors > 0)
                                {
                                    Logger.LogError(itemErrors + " Errors while serializing item " + item.m_id + " hierarchy as XML", item);
                                    m_itemWriteErrorCount += itemErrors;
                                }
                                else if (dataSerializer != null)
                                {
                                    // itemErrors is zero here, so this simply takes the
                                    // DataSerializer's error count.
                                    itemErrors += dataSerializer.AddToHierarchy(serializableItem);
                                    if (itemErrors > 0)
                                    {
                                        Logger.LogError(itemErrors + " Errors while serializing item " + item.m_id + " hierarchy as JSON", item);
                                        m_itemWriteErrorCount += itemErrors;
                                    }
                                }
                            }
                            else
                            {
                                Logger.LogError("Unable to serialize root child node : " + item.m_id + " as it is not serializable\n", item);
                                SceneManager.GetInstance().GetItemsCount(item, ref m_itemWriteErrorCount, false, true);
                            }
                        }
                    }
                    else
                    {
                        // A node that is not an Item, including a null entry, counts as one error.
                        Logger.LogError("Root child item is undefined!\n");
                        m_itemWriteErrorCount++;
                    }
                }
            }
            writer.WriteEndElement();
            if (m_itemWriteErrorCount > 0)
            {
                result = false;
            }
            return result;
        }
    }
}
