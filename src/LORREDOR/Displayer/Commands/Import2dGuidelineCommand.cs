/*
 * Undoable command that imports a 2D guideline by attaching a G2dItem to a temporary GameObject.
 * The guideline is either mapped onto an existing G2dMappingItem parent or created on its own at a
 * world position. The first Do starts the load and shows a loading wheel.
 * OnGuidelineLoadedCallback later removes the wheel, marks the command done and, outside mapping
 * mode, records the loaded item as the created node. Undo hides nodes through IsDeleted and keeps
 * the ones it hid in m_disabledNodesRefs. A later Do restores exactly those nodes, and discarding
 * from redo history destroys them.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Turnover;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Displayer.Commands {
    public class Import2dGuidelineCommand : ISynchronizedCommand {
        private string m_guidelineId;
        private Vector3 m_position;
        private NodeReference m_parentNodeRef;
        /// <summary>
        /// Set only by the load callback, and IsDone returns it, so the command reports done only
        /// once the guideline has loaded.
        /// </summary>
        private bool m_isGuidelineLoaded;

        private GameObject m_loadingIcon;

        private NodeReference m_guidelineCreatedNodeRef;
        /// <summary>
        /// True when the parent is a G2dMappingItem. The guideline then belongs to that existing
        /// item, so Undo hides only the item's children, never the item itself.
        /// </summary>
        private bool m_mappingMode;
        /// <summary>
        /// Nodes hidden by the most recent Undo. Redo re-enables these nodes, and discarding from
        /// the redo history destroys them.
        /// </summary>
        private List<NodeReference> m_disabledNodesRefs;

        public Import2dGuidelineCommand() {}
        public Import2dGuidelineCommand(string guidelineId, Vector3 position, Node parent) {
            m_guidelineId = guidelineId;
            m_position = position;
            m_parentNodeRef = (parent != null) ? parent.Reference : null;
            m_isGuidelineLoaded = false;

            m_guidelineCreatedNodeRef = null;
            m_mappingMode = false;
            m_disabledNodesRefs = new List<NodeReference>();
        }

        public string GetName() {return m_name;}

        private static string m_name = "Import2dGuideline";

        /// <summary>
        /// Hides the node and its whole subtree but records only nodes that were still visible. A
        /// node already deleted before Undo therefore stays deleted after redo.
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

        public bool Do()
        {
            // A null created reference marks the first run. Once that reference is set, Do acts as
            // redo.
            if (m_guidelineCreatedNodeRef == null)
            {
                m_loadingIcon = UIMainController.Instance.LoadingWheelController.Create(m_position);

                GameObject dummy = new GameObject("dummy");
                if (m_parentNodeRef != null && m_parentNodeRef.Node != null) dummy.transform.parent = m_parentNodeRef.Node.Transform;
                // m_position is applied as a world position, whether or not the dummy has a
                // parent.
                dummy.transform.position = m_position;
                G2dItem dummyGuideline = dummy.AddComponent<G2dItem>();

                if (m_parentNodeRef != null && m_parentNodeRef.Node != null && m_parentNodeRef.Node is G2dMappingItem)
                {
                    // Mapping mode: the guideline is loaded onto the existing G2dMappingItem
                    // through the model's MappingItem rather than as a new standalone item.
                    Logger.Log("Map g2d : " + m_guidelineId + " on item : " + m_parentNodeRef.Node.m_id + "\n", m_parentNodeRef.Node);

                    m_mappingMode = true;
                    G2dMappingItem g2dMappingItem = m_parentNodeRef.Node as G2dMappingItem;

                    G2dItemModel g2dItemModel = new G2dItemModel();
                    g2dItemModel.ExternalId = m_guidelineId;
                    g2dItemModel.Index = "0";
                    g2dItemModel.MappingItem = g2dMappingItem;

                    dummyGuideline.Init(-1, g2dItemModel);

                    // The created node is the pre-existing mapping item and is known at once, so
                    // later Do calls take the redo branch.
                    m_guidelineCreatedNodeRef = g2dMappingItem.Reference;
                }
                else
                {
                    Logger.Log("Create g2d : " + m_guidelineId + " at : " + m_position + "\n");

                    G2dItemModel g2dItemModel = new G2dItemModel();
                    g2dItemModel.ExternalId = m_guidelineId;
                    g2dItemModel.Index = "0";
                    // A standalone import sets ImportMode and ForceDownload. Its created node is
                    // known only when the load callback fires.
                    g2dItemModel.ImportMode = true;
                    g2dItemModel.ForceDownload = true;

                    dummyGuideline.Init(-1, g2dItemModel);
                }

                dummyGuideline.AddOnLoadedCallback(OnGuidelineLoadedCallback);
            }
            else
            {
                foreach (NodeReference nodeRef in m_disabledNodesRefs)
                {
                    // Only null references are skipped here. Every entry came from a node that
                    // existed when Undo ran.
                    if (nodeRef != null)
                    {
                        nodeRef.Node.IsDeleted = false;
                    }
                }

                TurnoverController.GetInstance()?.UpdateTurnover(true);
            }

            return true;
        }

        public void Undo()
        {
            m_disabledNodesRefs.Clear();

            // Outside mapping mode the whole imported tree is hidden. In mapping mode only the
            // mapping item's children are hidden, because the item existed before the import.
            if (!m_mappingMode) DeactivateRecursively(m_guidelineCreatedNodeRef.Node);
            else
            {
                foreach (Node child in m_guidelineCreatedNodeRef.Node.ChildrenCopy)
                    DeactivateRecursively(child);
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();

            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory() {}

        public void OnDiscardFromRedoHistory()
        {
            // Destroys only the nodes the last Undo hid, then clears the created reference.
            foreach (NodeReference nodeRef in m_disabledNodesRefs)
            {
                if (nodeRef != null && nodeRef.Node != null)
                    nodeRef.Node.DestroySelf(true);
            }
            m_guidelineCreatedNodeRef = null;
        }

        public bool IsDone() {return m_isGuidelineLoaded;}
        private void OnGuidelineLoadedCallback(Item item)
        {
            Object.Destroy(m_loadingIcon);

            m_isGuidelineLoaded = true;
            // In mapping mode the created reference was already set to the mapping item in Do, so
            // it is kept.
            if (!m_mappingMode) m_guidelineCreatedNodeRef = item.Reference;

            TurnoverController.GetInstance()?.UpdateTurnover(true);
        }
    }
}
