/*
 * Reads a scene XML document in two passes and drives the reader for each section. Read walks one
 * shared XmlReader over the top level: it deserializes metadata, runs the first globals pass
 * (cameras, grid, background, imported documents, manipulators) on a subtree, and hands the
 * children element to ItemsReader, adding the read count to SceneManager's totals. While a scene
 * is loading it also registers OnSceneLoaded, which after items load re-reads the document from
 * its string and runs the second globals pass (turnover, rulers, notes, selection groups, star
 * item icons). The helper readers at the end each deserialize one section with XmlSerializer and
 * apply it to scene controllers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Displayer.Turnover;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class SceneReader : ISceneReader
    {
        /// <summary>
        /// Kept from Read so the items-loaded callback can open a fresh reader on the same
        /// document.
        /// </summary>
        private DocumentHandler m_sceneDocument;

        /// <summary>
        /// The root and local position given to ItemsReader; the same values, together with
        /// m_resetDocumentTranslatePosition, form the position offset for rulers and notes.
        /// </summary>
        private Item m_rootItem;
        private Vector3 m_localPosition;
        private Vector3 m_resetDocumentTranslatePosition;

        private SceneManager m_sceneManager;

        /// <summary>
        /// With no root item and zero offsets, rulers and notes positions are shifted by nothing.
        /// </summary>
        public SceneReader()
        {
            m_sceneDocument = null;
            m_rootItem = null;
            m_localPosition = Vector3.zero;
            m_resetDocumentTranslatePosition = Vector3.zero;

            m_sceneManager = SceneManager.GetInstance();
        }

        public SceneReader(Item rootItem, Vector3 localPosition)
        {
            m_sceneDocument = null;
            m_rootItem = rootItem;
            m_localPosition = localPosition;
            m_resetDocumentTranslatePosition = Vector3.zero;

            m_sceneManager = SceneManager.GetInstance();
        }

        public SceneReader(Item rootItem, Vector3 localPosition, Vector3 resetDocumentTranslatePosition)
        {
            m_sceneDocument = null;
            m_rootItem = rootItem;
            m_localPosition = localPosition;
            m_resetDocumentTranslatePosition = resetDocumentTranslatePosition;

            m_sceneManager = SceneManager.GetInstance();
        }

        /// <summary>
        /// Returns false only when a "vo_error" element is met; errors from the section readers are
        /// logged and reading goes on, so true does not mean every section loaded.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            // Tick mark used to time the sections; each logged time covers the span since the
            // previous logged section.
            long previousTime = DateTime.UtcNow.Ticks;

            m_sceneDocument = sceneDocument;
            // The handler's cached reader, so nested readers given the same handler continue from
            // this loop's position.
            XmlReader reader = sceneDocument.Reader;

            // Set after a section has been read: the nested reading has already moved the shared
            // reader, so calling Read again could skip the node it now sits on; the loop checks
            // that node first.
            bool nextTurn = false;

            while (nextTurn || reader.Read())
            {
                if (nextTurn)
                {
                    nextTurn = false;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    // A "vo_error" element anywhere in the walk aborts reading at once, whatever
                    // has been read before.
                    if (reader.Name == "vo_error")
                    {
                        return false;
                    }

                    if (reader.Name == "metadata")
                    {
                        // MoveToElement keeps the reader on the element itself, leaving any
                        // attribute, before the deserializer starts there.
                        reader.MoveToElement();
                        ReadMetadata(sceneDocument);
                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "globals")
                    {
                        Logger.Log("Read globals first pass\n");
                        // An empty globals element falls through to the checks below and is
                        // skipped without registering the second pass.
                        if (!reader.IsEmptyElement)
                        {
                            // The second pass is scheduled only while SceneManager reports a scene
                            // loading; otherwise this reader never runs it.
                            if (m_sceneManager.IsLoadingAnyScene)
                            {
                                m_sceneManager.AddOnSceneItemsLoadedCallback(OnSceneLoaded);
                            }

                            reader.MoveToElement();
                            // ReadSubtree confines the first pass to the globals element; a new
                            // handler wraps that subtree reader.
                            ReadGlobalsFirstPass(new DocumentHandler(reader.ReadSubtree()));
                            nextTurn = true;

                            long currentTime = DateTime.UtcNow.Ticks;
                            // Converts ticks to whole milliseconds, then to seconds: 25,000,000
                            // ticks give 2500 ms and log 2.5.
                            Logger.Log("Read scene globals first pass time : " + (((currentTime - previousTime) / TimeSpan.TicksPerMillisecond) / 1000f) + "\n");
                            previousTime = currentTime;
                            continue;
                        }
                    }
                    if (reader.Name == "children")
                    {
                        Logger.Log("Read scene items\n");
                        if (!reader.IsEmptyElement)
                        {
                            reader.MoveToElement();

                            // ItemsReader is given this same handler, whose Reader is the reader
                            // this loop is walking.
                            ItemsReader itemsReader = new ItemsReader(m_rootItem, m_localPosition);
                            if (!itemsReader.Read(sceneDocument))
                            {
                                Logger.LogError("Error while reading scene items\n");
                            }

                            // Both totals grow by the number of items read; each Read adds to them
                            // rather than resetting them.
                            m_sceneManager.SceneNodesCount += itemsReader.ReadItemCount;
                            m_sceneManager.NodesToLoadCount += itemsReader.ReadItemCount;

                            long currentTime = DateTime.UtcNow.Ticks;
                            Logger.Log("Read scene items time : " + (((currentTime - previousTime) / TimeSpan.TicksPerMillisecond) / 1000f) + "\n");
                            previousTime = currentTime;

                            nextTurn = true;

                            continue;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deserializes the metadata element from the shared reader and, when the document gives a
        /// highest item id, sets SceneManager's MaxRegisteredNodeId from it. Failures are logged
        /// and swallowed, so Read continues either way.
        /// </summary>
        private void ReadMetadata(DocumentHandler sceneDocument)
        {
            XmlReader reader = sceneDocument.Reader;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentMetadata));
                DocumentMetadata readMetadata = serializer.Deserialize(reader) as DocumentMetadata;

                Logger.Log("DOCUMENT INFO\n" +
                    "  appVersion : " + readMetadata.documentInfo.writer.appVersion + "\n" +
                    "SCENE\n" +
                    "  itemsCount : " + readMetadata.documentInfo.scene.itemsCount +
                    "  maxItemInternalId : " + readMetadata.documentInfo.scene.maxItemInternalId +
                    "\n");

                // Only a non-empty string reaches MaxItemInternalId; a non-numeric one would still
                // log and set the id to 0.
                if (!string.IsNullOrEmpty(readMetadata.documentInfo.scene.maxItemInternalId))
                {
                    SceneManager.GetInstance().MaxRegisteredNodeId = readMetadata.documentInfo.scene.MaxItemInternalId;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deserializing document metatada :\n" + e);
            }
        }

        /// <summary>
        /// First globals pass over the subtree reader: each known child element is dispatched to
        /// its reader, which consumes it through the same handler, and other elements are ignored.
        /// Reader failures are only logged.
        /// </summary>
        private void ReadGlobalsFirstPass(DocumentHandler sceneDocument)
        {
            XmlReader reader = sceneDocument.Reader;

            bool nextTurn = false;

            while (nextTurn || reader.Read())
            {
                if (nextTurn)
                {
                    nextTurn = false;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "cameras")
                    {
                        reader.MoveToElement();

                        CamerasReader camerasReader = new CamerasReader();
                        if (!camerasReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document cameras\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "grid")
                    {
                        reader.MoveToElement();

                        GridReader gridReader = new GridReader();
                        if (!gridReader.Read(sceneDocument))
                        {
                            Logger.Log("Error while reading document grid\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "background")
                    {
                        reader.MoveToElement();

                        BackgroundReader backgroundReader = new BackgroundReader();
                        if (!backgroundReader.Read(sceneDocument))
                        {
                            Logger.Log("Error while reading document background\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "importedDocuments")
                    {
                        reader.MoveToElement();

                        ImportedDocumentsReader importedDocumentsReader = new ImportedDocumentsReader();
                        if (!importedDocumentsReader.Read(sceneDocument))
                        {
                            Logger.Log("Error while reading imported documents\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "manipulators")
                    {
                        reader.MoveToElement();

                        ManipulatorsReader manipulatorsReader = new ManipulatorsReader();
                        if (!manipulatorsReader.Read(sceneDocument))
                        {
                            Logger.Log("Error while reading document manipulators\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once: it unregisters itself before anything else, and a failed load skips the
        /// second pass.
        /// </summary>
        private void OnSceneLoaded(bool success)
        {
            m_sceneManager.RemoveOnSceneItemsLoadedCallback(OnSceneLoaded);
            if (!success)
            {
                return;
            }

            // NewReader re-parses m_sceneDocument's stored string from the start, so this pass
            // needs the document to have come from a string; it also replaces the handler's cached
            // reader.
            XmlReader reader = m_sceneDocument.NewReader;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "globals")
                {
                    Logger.Log("Read globals second pass\n");

                    if (!reader.IsEmptyElement)
                    {
                        long previousTime = DateTime.UtcNow.Ticks;

                        reader.MoveToElement();
                        ReadGlobalsSecondPass(new DocumentHandler(reader.ReadSubtree()));

                        long currentTime = DateTime.UtcNow.Ticks;
                        Logger.Log("Read scene globals second pass time : " + (((currentTime - previousTime) / TimeSpan.TicksPerMillisecond) / 1000f) + "\n");
                        // Stops after the first non-empty globals element; an empty one is passed
                        // over and the search continues.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Second globals pass, run from the items-loaded callback, so the node lookups by id in
        /// the selection group and star icon readers happen after items are read.
        /// </summary>
        private void ReadGlobalsSecondPass(DocumentHandler sceneDocument)
        {
            XmlReader reader = sceneDocument.Reader;

            bool nextTurn = false;

            while (nextTurn || reader.Read())
            {
                if (nextTurn)
                {
                    nextTurn = false;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "turnover")
                    {
                        reader.MoveToElement();

                        TurnoverReader turnoverReader = new TurnoverReader();
                        if (!turnoverReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document turnover information\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "rulers")
                    {
                        reader.MoveToElement();

                        // Offset given to rulers and notes: the local position minus the reset
                        // position, plus the root's world position. A local position of (1,0,0), a
                        // reset position of (0,0,2) and a root at (0,5,0) give (1,5,-2).
                        Vector3 resetPosOffset = m_localPosition - m_resetDocumentTranslatePosition;
                        if (m_rootItem != null)
                        {
                            resetPosOffset += m_rootItem.transform.position;
                        }

                        RulersReader rulersReader = new RulersReader(resetPosOffset);
                        if (!rulersReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document rulers\n");
                        }

                        nextTurn = true;
                        continue;
                    }

                    if (reader.Name == "notes")
                    {
                        reader.MoveToElement();

                        Vector3 resetPosOffset = m_localPosition - m_resetDocumentTranslatePosition;
                        if (m_rootItem != null)
                        {
                            resetPosOffset += m_rootItem.transform.position;
                        }
                        NotesReader notesReader = new NotesReader(resetPosOffset);
                        if (!notesReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document notes\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    // Selection groups are skipped whenever a ScreenshoterManager instance exists;
                    // the element is then left for the loop to read past.
                    if (reader.Name == "selectionGroups" && ScreenshoterManager.GetInstance() == null)
                    {
                        reader.MoveToElement();

                        SelectionGroupsReader selectionGroupsReader = new SelectionGroupsReader();
                        if (!selectionGroupsReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document selection groups\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                    if (reader.Name == "starItemIcons")
                    {
                        reader.MoveToElement();

                        StarItemIconsReader starItemIconsReader = new StarItemIconsReader();
                        if (!starItemIconsReader.Read(sceneDocument))
                        {
                            Logger.LogError("Error while reading document star item icons\n");
                        }

                        nextTurn = true;
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deserializes the selection groups section and restores each group on the scene nodes it
    /// names.
    /// </summary>
    public class SelectionGroupsReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentSelectionGroups));
                DocumentSelectionGroups readSelectionGroups = serializer.Deserialize(sceneDocument.Reader) as DocumentSelectionGroups;
                // There is nothing to apply when the section is empty; the method still returns
                // true.
                if (readSelectionGroups != null && readSelectionGroups.list != null && readSelectionGroups.list.Count > 0)
                {
                    SceneManager sceneManager = SceneManager.GetInstance();
                    for (int i = 0; i < readSelectionGroups.list.Count; i++)
                    {
                        List<int> nodesList = readSelectionGroups.list[i].nodesList;
                        if (nodesList != null && nodesList.Count > 0)
                        {
                            List<Node> nodes = new List<Node>();
                            for (int nodeIdx = 0; nodeIdx < nodesList.Count; nodeIdx++)
                            {
                                // Ids with no node in SceneManager are dropped, so a group is
                                // built only from nodes that exist.
                                Node node = sceneManager.GetNode(nodesList[nodeIdx]);
                                if (node != null)
                                {
                                    nodes.Add(node);
                                }
                            }

                            // A group needs at least two found nodes, and the first one receives
                            // the rest. Ids [4, 9, 12] with 9 missing give nodes 4 and 12, and
                            // node 4 gets [12].
                            if (nodes.Count > 1)
                            {
                                nodes[0].AddToGroup(nodes.GetRange(1, nodes.Count - 1));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, from parsing or from applying, is logged and reported as false;
                // groups applied before it stay applied.
                Logger.LogError("Error in SelectionGroupsReader :\n" + e);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Deserializes the star item icons section, restores the highest icon id on the HUD controller
    /// and creates one icon per entry.
    /// </summary>
    public class StarItemIconsReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentStarItemIcons));
                DocumentStarItemIcons readStarItemIcons = serializer.Deserialize(sceneDocument.Reader) as DocumentStarItemIcons;

                if (readStarItemIcons != null)
                {
                    // Checking the raw string keeps an absent maxInternalId from overwriting the
                    // controller's value with 0.
                    if (!string.IsNullOrEmpty(readStarItemIcons.maxInternalId))
                    {
                        HUDStarItemIconsController.Instance.MaxStarItemInternalId = readStarItemIcons.MaxInternalId;
                    }

                    if (readStarItemIcons.list != null && readStarItemIcons.list.Count > 0)
                    {
                        HUDStarItemIconsController hudStarItemIconsController = HUDStarItemIconsController.Instance;
                        SceneManager sceneManager = SceneManager.GetInstance();

                        for (int i = 0; i < readStarItemIcons.list.Count; i++)
                        {
                            DocumentStarItemIcons.StarItemIcon star = readStarItemIcons.list[i];
                            // Each icon gets its stored id and the node that SceneManager returns
                            // for its parentId.
                            hudStarItemIconsController.CreateIcon(star.internalId, sceneManager.GetNode(star.parentId));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in StarItemIconsReader :\n" + e);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Deserializes the turnover section and rebuilds the zones on TurnoverController.
    /// </summary>
    public class TurnoverReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentTurnover));
                DocumentTurnover readTurnover = serializer.Deserialize(sceneDocument.Reader) as DocumentTurnover;

                // Without a controller the section has still been consumed by Deserialize above,
                // and is then ignored with success.
                TurnoverController turnoverController = TurnoverController.GetInstance();

                if (turnoverController == null)
                {
                    return true;
                }

                if (readTurnover != null && readTurnover.zones != null)
                {
                    turnoverController.ShowZones.Value = readTurnover.showZones;
                    foreach (DocumentTurnover.Zone zone in readTurnover.zones)
                    {
                        // ConvertId turns the string id into the controller's integer id; a result
                        // of -1, or a zone without shape points, skips the zone.
                        int zoneId = turnoverController.ConvertId(zone.internalId);

                        if (zoneId != -1 && zone.shapePoints != null && zone.shapePoints.Count > 0)
                        {
                            turnoverController.AddZone(zoneId, zone.name);
                            turnoverController.SetZoneColor(zoneId, zone.color);
                            turnoverController.SetZoneShape(zoneId, zone.shapePoints);
                        }
                    }

                    // Called once after every zone is in place, and only when the zones list
                    // exists.
                    turnoverController.InitNodesZones();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in TurnoverReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
