/*
 * Builds the saved or exported scene as XML in memory, and in V5 sessions it also builds a JSON
 * form through a DataSerializer. The root Document element holds the metadata, then a globals
 * block written only in SaveGuideline mode, then the item hierarchy. Failures in the global
 * components are only logged, while a failure in the items or the JSON serialization makes Write
 * return false. Results are stored by format and read through GetAllDocuments after Write.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class SceneWriter : ISceneWriter
    {
        /// <summary>
        /// Filled only by Write. Because it uses Add, each instance supports a single Write call.
        /// </summary>
        private readonly Dictionary<DataFormat, string> _writtenData = new Dictionary<DataFormat, string>();
        private readonly Mode m_mode;
        private readonly List<Node> m_nodesToWrite;
        private readonly int          m_itemsToWriteCount;
        
        public SceneWriter(Mode mode, List<Node> nodesToWrite, int itemsToWriteCount)
        {
            m_mode = mode;
            m_nodesToWrite = nodesToWrite;
            m_itemsToWriteCount = itemsToWriteCount;
            
        }

        public enum Mode
        {
            SaveGuideline,   // save all components and nodes of the scene
            SaveComposite,   // save all components, save nodes by copying them and deleting selected ones
            ExportComposite  // export only components and nodes that are selected
        }
        
        /// <summary>
        /// Returns the live dictionary, which is empty before Write. The Xml key appears only on
        /// success, and the JSon key appears only in SaveGuideline mode in a V5 session.
        /// </summary>
        public IReadOnlyDictionary<DataFormat, string> GetAllDocuments()
        {
            return _writtenData;
        }

        public bool Write()
        {
            bool dataSerializedSuccessfully = true;
            
            var sceneManager = SceneManager.GetInstance();
            
            var tick = DateTime.UtcNow.Ticks;
            
            var stringWriter = new System.IO.StringWriter();
            
            var xmlWriter = new XmlTextWriter(stringWriter);

            xmlWriter.WriteStartElement("Document");
            // Only the two save modes tag the document with the scene's external id, so an export
            // carries none.
            if (m_mode == Mode.SaveGuideline || m_mode == Mode.SaveComposite)
            {
                xmlWriter.WriteStartAttribute("externalId");
                xmlWriter.WriteString(sceneManager.DocumentExternalId);
                xmlWriter.WriteEndAttribute();
            }
            
            Logger.Log("Saving : " + m_itemsToWriteCount.ToString() + " items\n");

            DataSerializer dataSerializer = null;

            // Outside V5 sessions dataSerializer stays null, and the component writers receive
            // null and skip the JSON side.
            if (SessionInfo.Instance.IsV5)
            {
                //Get the current application version
                string appVersion = AppVersion.Instance.Version.ToString();
                //Pass the application version to a GuidelineObject wrapper, create a new DataSerializer from this wrapper
                dataSerializer = new DataSerializer(new GuidelineObject(appVersion));
            }

            // Document's Metadata
            WriteDocumentMetadata(xmlWriter, m_itemsToWriteCount);
            
            // Globals
            if (m_mode == Mode.SaveGuideline)
            {
                // Each global component writes its own child element in this fixed order. A
                // component that fails is logged and leaves its part out, but the save still
                // continues.
                xmlWriter.WriteStartElement("globals");
                // Cameras
                var camerasWriter = new CamerasWriter();
                if (!camerasWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document cameras\n");
                }
                // TurnoverZones
                var zonesWriter = new TurnoverWriter();
                // In V5 sessions a turnover failure is not even logged, for example when there is
                // no TurnoverController instance.
                if (!zonesWriter.Write(xmlWriter) && !SessionInfo.Instance.IsV5)
                {
                    Logger.LogError("Error while writing document turnover infos\n");
                }
                // Grid
                var gridWriter = new GridWriter();
                if (!gridWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document grid\n");
                }
                // Background
                var backgroundWriter = new BackgroundWriter();
                if (!backgroundWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document background\n");
                }
                
                // 2d Documents
                var importedDocumentsWriter = new ImportedDocumentsWriter();
                if( !importedDocumentsWriter.Write( xmlWriter ) )
                {
                    Logger.LogError( "Error while writing document imported documents\n" );
                }
                
                // Manipulators
                var manipulatorWriter = new ManipulatorsWriter( m_mode );
                if (!manipulatorWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document manipulators\n");
                }
                // Group selections
                var selectionGroupsWriter = new SelectionGroupsWriter(m_nodesToWrite);
                if (!selectionGroupsWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document selection groups\n");
                }
                // Notes
                var notesWriter = new NotesWriter(m_mode, m_nodesToWrite);
                if (!notesWriter.Write(xmlWriter, dataSerializer))
                {
                    Logger.LogError("Error while writing document notes\n");
                }
                // Rulers
                var rulersWriter = new RulersWriter(m_mode, m_nodesToWrite);
                if (!rulersWriter.Write(xmlWriter))
                {
                    Logger.LogError("Error while writing document rulers\n");
                }
                // Star item icons
                var iconsWriter = new StarItemIconsWriter(m_mode, m_nodesToWrite);
                if (!iconsWriter.Write(xmlWriter, dataSerializer))
                {
                    Logger.LogError("Error while writing document star item icons\n");
                }
                // End
                xmlWriter.WriteEndElement();

                // Ticks are 100 ns units, so dividing by 10000 gives whole milliseconds and
                // dividing by 1000f gives seconds. For example, 25,000,000 ticks become 2500 ms,
                // which logs as 2.5.
                Logger.Log("Write scene globals time : " + ((DateTime.UtcNow.Ticks - tick) / 10000L / 1000f).ToString() + "\n");
            }
            
            // Items
            tick = DateTime.UtcNow.Ticks;
            // For composite, rename each id piece-wise
            if (m_mode == Mode.ExportComposite)
            {
                // The selected roots and all their descendants are renumbered depth-first from 0,
                // so the export holds compact ids. For example, root A with children B and C
                // becomes A=0, B=1, C=2.
                var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
                m_compositeNodeRewriteStartId = 0;
                m_compositeNodeIdMap = new Dictionary<Node, int>();
                for (var i = 0; i < selectedNodes.Count; ++i)
                {
                    RewriteNodeId(selectedNodes[i]);
                }
            }
            
            // Write
            var itemsWriter = new ItemsWriter(m_mode, m_nodesToWrite);
            // In ExportComposite mode the items are written with the temporary ids. The real ids
            // are restored further down.
            if (!itemsWriter.Write(xmlWriter, dataSerializer))
            {
                Logger.LogError("Error while writing document items hierarchy. Item write errors : " + itemsWriter.ItemWriteErrorCount.ToString() + "\n");
                dataSerializedSuccessfully = false;
            }
            // The JSON result is stored even when Serialize reports failure, and in that case the
            // XML result is not stored.
            if (m_mode == Mode.SaveGuideline && dataSerializer != null)
            {
                string serializedString;
                dataSerializedSuccessfully &= dataSerializer.Serialize(out serializedString); 
                _writtenData.Add(DataFormat.JSon, serializedString);
            }
            if (m_mode == Mode.ExportComposite)
            {
                // This puts back each node's original id from the map. It must run after the items
                // are written and before the scene is used again.
                ResetCompositeNodeIds();
            }
            Logger.Log("Write scene items time : " + 
                       ((DateTime.UtcNow.Ticks - tick) / 10000L / 1000f).ToString() + "\n");
            // End of document
            xmlWriter.WriteEndElement();
            
            // On failure GetAllDocuments holds no XML, and callers see this through the false
            // return.
            if (dataSerializedSuccessfully)
                _writtenData.Add(DataFormat.Xml, stringWriter.ToString());
            return dataSerializedSuccessfully;
        }
        
        /// <summary>
        /// Writes the file metadata into the document.
        /// The file's metadata are all the "environmental" information related to the file and not the scene it self
        /// such as the guideline version, guideline exporter version, scene language etc. .
        /// These are placed in the document header.
        /// </summary>
        /// <param name="xmlWriter">An opened XmlWriter into the file the metadata should be written into</param>
        /// <param name="itemsCount"></param>
        private void WriteDocumentMetadata(XmlWriter xmlWriter, int itemsCount)
        {
            // Create a new wrapper of the metadata
            var documentMetadata = new DocumentMetadata();
            // Get the application version (the guideline version)
            var appVersion = AppVersion.Instance.ToString();
            // This uses AppVersion.Instance.ToString(), while Write's V5 path uses
            // Version.ToString(), so the two strings may differ.
            documentMetadata.documentInfo.writer.appVersion = appVersion;
            // Write the item count
            documentMetadata.documentInfo.scene.ItemsCount = itemsCount;
            // Only a full guideline save records the highest registered node id. For composites
            // the value is set to null.
            if (m_mode == Mode.SaveGuideline)
            {
                // Write the max item internal id based on the scene manager
                var maxItemInternalId = SceneManager.GetInstance().MaxRegisteredNodeId;
                documentMetadata.documentInfo.scene.MaxItemInternalId = maxItemInternalId;
            }
            else
            {
                // For compositing, this value is meaningless
                documentMetadata.documentInfo.scene.maxItemInternalId = null;
            }
            
            // Create a new xml schema
            var xmlSerializer = new XmlSerializer(typeof(DocumentMetadata));
            // Wrapper for xml namespaces
            var xmlns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations to the element.
            xmlns.Add(String.Empty, string.Empty);
            xmlSerializer.Serialize(xmlWriter, documentMetadata, xmlns);
        }

        /// <summary>
        /// Iterates the map filled by RewriteNodeId and assigns each stored original id back to its
        /// node.
        /// </summary>
        private void ResetCompositeNodeIds()
        {
            foreach (var pair in m_compositeNodeIdMap)
            {
                pair.Key.m_id = pair.Value;
            }
        }

        /// <summary>
        /// Records the node's current id before overwriting it. It then recurses into the children
        /// so that each subtree receives consecutive ids in pre-order.
        /// </summary>
        private void RewriteNodeId(Node node)
        {
            m_compositeNodeIdMap.Add(node, node.m_id);
            node.m_id = m_compositeNodeRewriteStartId++;
            var children = node.Children;
            for (var i = 0; i < children.Count; ++i)
            {
                RewriteNodeId(children[i]);
            }
        }
        
        /// <summary>
        /// The counter and the id map are set only at the start of an ExportComposite write. In
        /// other modes the map stays null.
        /// </summary>
        int m_compositeNodeRewriteStartId;
        Dictionary<Node, int> m_compositeNodeIdMap;
    }
}
