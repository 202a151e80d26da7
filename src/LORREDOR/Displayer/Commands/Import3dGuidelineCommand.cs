/*
 * Undoable command that imports a 3D guideline document into the scene under an optional parent
 * item. The first Do snapshots the existing HUD ruler ids and asks ServicesManager for the
 * guideline source. OnSourceAvailable merges and loads that source through SceneManager, then
 * waits for the scene-items-loaded callback. In that callback, OnGuidelineLoaded finds the root
 * nodes listed in the document and the rulers that appeared since the snapshot. Undo marks those
 * root trees and rulers deleted, keeping the list of nodes it actually hid. A later Do restores
 * them, and discarding from redo history destroys the root trees.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using LORREDOR.Command;
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI.Interface;
using Object = UnityEngine.Object;

namespace LORREDOR.Displayer.Commands {

    public class Import3dGuidelineCommand : ISynchronizedCommand {

        public static string m_name = "Import3dGuideline";

        private string m_guidelineId;
        private UnityEngine.Vector3 m_position;

        private NodeReference m_parentNodeRef;
        /// <summary>
        /// Set when loading ends, whether it succeeded, failed or found no document. IsDone returns
        /// it, and Do uses it to tell the first run from a redo.
        /// </summary>
        private bool m_isGuidelineLoaded;

        private UnityEngine.GameObject m_loadingIcon;

        /// <summary>
        /// Holds the document from OnSourceAvailable until OnGuidelineLoaded. There FindRootNodes
        /// parses it, and then it is cleared.
        /// </summary>
        private string m_documentString;

        /// <summary>
        /// Stays null unless FindRootNodes finds at least one internalId attribute.
        /// </summary>
        private List<NodeReference> m_createdRootNodeRefs;
        /// <summary>
        /// Nodes hidden by the last Undo. It is set to null after a redo restores them.
        /// </summary>
        private List<NodeReference> m_disabledNodesRefs;
        
        /// <summary>
        /// Ruler ids present before the import, captured by the first Do.
        /// </summary>
        List<int> _existingRulers;
        /// <summary>
        /// Ruler ids that appeared during the import. It stays null when none did.
        /// </summary>
        List<int> _createdRulers;

        public Import3dGuidelineCommand() { }

        public Import3dGuidelineCommand(
            string guidelineId,
            UnityEngine.Vector3 position,
            Node parentNode)
        {
            m_guidelineId = guidelineId;
            m_position = position;

            m_parentNodeRef = (parentNode != null) ? parentNode.Reference : null;

            m_isGuidelineLoaded = false;
            m_loadingIcon = null;
        }

        public bool IsDone() {return m_isGuidelineLoaded;}
        public string GetName() {return m_name;}

        public bool Do()
        {
            if (!m_isGuidelineLoaded)
            {
                m_loadingIcon = UIMainController.Instance.LoadingWheelController.Create(m_position);

                _existingRulers = GetSceneRulerIds();
                
                ServicesManager.GetInstance().GetGuidelineSource(m_guidelineId, OnSourceAvailable);
            }
            else
            {
                // Redo re-enables only the nodes that Undo actually hid, then drops the list.
                if (m_disabledNodesRefs != null)
                {
                    foreach (NodeReference noderef in m_disabledNodesRefs)
                    {
                        if (noderef !=null)
                            noderef.Node.IsDeleted = false;
                    }
                    m_disabledNodesRefs.Clear();
                    m_disabledNodesRefs = null;
                }

                if (_createdRulers != null && _createdRulers.Count > 0)
                {
                    // Each ruler created by the import is flagged visible again by its id.
                    foreach (int rulerId in _createdRulers)
                    {
                        HUDRuler.GetRuler(rulerId).IsDeleted = false;
                    }
                }
                    
                TurnoverController.GetInstance()?.UpdateTurnover(true);
            }

            return true;
        }

        private void OnSourceAvailable(string documentString)
        {
            // A null document logs an error and an empty one logs a warning. In both cases the
            // command is marked done with nothing recorded, so Undo has no nodes or rulers to
            // hide.
            if(string.IsNullOrEmpty(documentString))
            {
                if (documentString == null)
                    Logger.LogError("Guideline : " + m_guidelineId + " document is undefined\n");
                else
                    Logger.LogWarning("Requested guideline is empty, nothing to import");

                m_isGuidelineLoaded = true;
                if(m_loadingIcon != null) Object.Destroy(m_loadingIcon);
                return;
            }

            m_documentString = documentString;

            UnityEngine.Vector3 localPosition = UnityEngine.Vector3.zero;
            // With an Item parent, the world drop position is converted to that parent's local
            // space. Otherwise localPosition stays at zero.
            Item parentItem = m_parentNodeRef?.Node as Item;
            if (parentItem != null) localPosition = parentItem.Transform.InverseTransformPoint(m_position);

            SceneManager sceneManager = SceneManager.GetInstance();
            UnityEngine.Vector3 group_center = UnityEngine.Vector3.zero;
            // The document string and group_center are passed by ref. The string later parsed by
            // FindRootNodes and the center handed to the loader are therefore whatever the merge
            // leaves in them.
            sceneManager.MergeExternal3DDocument(ref m_documentString, ref group_center, new List<String> { "/Document/globals/cameras" });
            sceneManager.LoadImportedGuidelineFromSource(ref m_documentString, parentItem, localPosition, group_center, m_guidelineId);
            // The result arrives through OnGuidelineLoaded, which unregisters this callback
            // itself.
            sceneManager.AddOnSceneItemsLoadedCallback(OnGuidelineLoaded);
        }

        private void FindRootNodes()
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external resources that the document
            // references.
            document.XmlResolver = null;
            document.LoadXml(m_documentString);
            XPathNavigator navigator = document.CreateNavigator();

            // Identify root nodes in imported document
            XPathNavigator children = navigator.SelectSingleNode("/Document/children");
            if (children != null)
            {
                // Each direct child of /Document/children is treated as a root. For example,
                // internalId values "12" and "x" add the node with id 12 if the scene has it, and
                // log an error for "x".
                XPathNodeIterator it = children.Select("./*/@internalId");
                if (it.Count > 0)
                {
                    m_createdRootNodeRefs = new List<NodeReference>();
                    SceneManager sceneManager = SceneManager.GetInstance();
                    while (it.MoveNext())
                    {
                        string t = it.Current.Value;
                        int internalId = -1;
                        if (Int32.TryParse(t, out internalId))
                        {
                            // Ids that parse but match no scene node are skipped without a log.
                            Node n = sceneManager.GetNode(internalId);

                            if (n != null)
                            {
                                m_createdRootNodeRefs.Add(n.Reference);
                            }
                        }
                        else
                            Logger.LogError($"Unable to parse internalId : {t}\n");
                    }
                }
                else
                    Logger.LogError("Unable to find internalId on item nodes\n");
            }
            else
                Logger.LogCritical($"Cannot find Document node in scene XML {m_documentString}");
        }

        /// <summary>
        /// Takes a snapshot of the current ruler ids.
        /// </summary>
        private List<int> GetSceneRulerIds()
        {
            List<int> rulerIds = new List<int>();

            foreach (HUDRuler ruler in HUDRuler.GetAll())
            {
                rulerIds.Add(ruler.Id);
            }

            return rulerIds;
        }

        /// <summary>
        /// Compares the current ruler ids with the snapshot. For example, {1, 2} before and {1, 2,
        /// 5} after gives {5}.
        /// </summary>
        private void FindCreatedRulers()
        {
            foreach (int id in GetSceneRulerIds())
            {
                if (!_existingRulers.Contains(id))
                {
                    if (_createdRulers == null) _createdRulers = new List<int>();
                    _createdRulers.Add(id);
                }
            }
        }

        private void OnGuidelineLoaded(bool success)
        {
            // Removed first, so a later scene load does not call this command again.
            SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(OnGuidelineLoaded);
            if (success)
            {
                // Must run before m_documentString is cleared below, because FindRootNodes parses
                // it.
                FindRootNodes();
                FindCreatedRulers();
                TurnoverController.GetInstance()?.UpdateTurnover(true);
            }

            // On failure nothing is recorded, but the command is still marked done and the wheel
            // is removed.
            m_documentString = null;
            if(m_loadingIcon != null) Object.Destroy(m_loadingIcon);

            m_isGuidelineLoaded = true;
        }

        /// <summary>
        /// Hides the subtree but records only nodes that were not already deleted, so redo restores
        /// just those.
        /// </summary>
        private void DeactivateRecursively(Node node)
        {
            if (node.IsDeleted == false)
            {
                node.IsDeleted = true;
                m_disabledNodesRefs.Add(node.Reference);
            }

            foreach (Node child in node.ChildrenCopy)
                DeactivateRecursively(child);
        }

        public void Undo()
        {
            // A fresh list for each Undo, so redo restores only what this Undo hid.
            m_disabledNodesRefs = new List<NodeReference>();

            if (m_createdRootNodeRefs != null && m_createdRootNodeRefs.Count > 0)
            {
                foreach (NodeReference nodeRef in m_createdRootNodeRefs)
                {
                    if (nodeRef != null && nodeRef.Node != null)
                        DeactivateRecursively(nodeRef.Node);
                }
            }
            if (_createdRulers != null && _createdRulers.Count > 0)
            {
                foreach (int rulerId in _createdRulers)
                {
                    // Rulers are only flagged deleted, and redo flags the same ids back.
                    HUDRuler.GetRuler(rulerId).IsDeleted = true;
                }
            }
            
            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory() {}

        public void OnDiscardFromRedoHistory()
        {
            // Destroys each created root tree. Rulers and m_disabledNodesRefs are left as they
            // are.
            if (m_createdRootNodeRefs != null && m_createdRootNodeRefs.Count > 0)
            {
                foreach (NodeReference nodeRef in m_createdRootNodeRefs)
                {
                    if (nodeRef != null && nodeRef.Node != null)
                        nodeRef.Node.DestroyRecursively(false);
                }
            }
        }
    }

}
