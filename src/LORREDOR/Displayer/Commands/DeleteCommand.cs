/*
 * Deletes the current selection undoably by setting IsDeleted instead of destroying nodes. By
 * default each selected node is flagged together with its whole subtree. With deleteChildren
 * false, only the selected nodes are flagged and their live children move up to the deleted node's
 * parent, except parts belonging to a deleted composite, which are flagged as well. Moved children
 * are recorded per former parent, so Undo can unflag nodes, put children back and restore the
 * selection. Nodes that are still flagged when the command leaves undo history are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Commands
{
    public class DeleteCommand : LORREDOR.Command.ICommand
    {
        static string m_name = "Delete";

        private bool m_deleteChildren;
        /// <summary>
        /// Every node flagged by the last Do. Undo empties it after unflagging.
        /// </summary>
        private List<NodeReference> m_deletedNodeRefs;
        private List<NodeReference> m_previousSelection;
        /// <summary>
        /// Maps each former parent to the children moved away from it. It exists only when
        /// deleteChildren is false; the parameterless constructor leaves it null.
        /// </summary>
        private Dictionary<NodeReference, List<NodeReference>> m_previousSelectedNodesChildren;

        public DeleteCommand()
        {
            m_deleteChildren = true;
            m_deletedNodeRefs = new List<NodeReference>();
            m_previousSelectedNodesChildren = null;
        }

        public DeleteCommand(bool deleteChildren)
        {
            m_deleteChildren = deleteChildren;
            m_deletedNodeRefs = new List<NodeReference>();
            if (!m_deleteChildren)
            {
                m_previousSelectedNodesChildren = new Dictionary<NodeReference, List<NodeReference>>();
            }
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Flags the subtree. Only nodes that were not already deleted are recorded, so Undo never
        /// revives a node deleted elsewhere.
        /// </summary>
        private void DeleteRecursively(Node node)
        {
            if (!node.IsDeleted)
            {
                node.IsDeleted = true;
                m_deletedNodeRefs.Add(node.Reference);
            }

            foreach (Node child in node.ChildrenCopy)
            {
                DeleteRecursively(child);
            }
        }

        /// <summary>
        /// Walks a deleted composite's descendants. A composite part whose root is already flagged
        /// in this command is flagged and its children are visited. Any other item is recorded
        /// under its current parent and moved to the composite's parent. Example: composite C under
        /// P holds part A, and a foreign item X sits under A; A is flagged, while X is recorded
        /// under A and moved to P.
        /// </summary>
        private void DeleteCompositeRecursivelyAndReparentChildren(NodeReference composite, Item item)
        {
            if (item != null && !item.IsDeleted)
            {
                if (item.Model.IsCompositePart && m_deletedNodeRefs.Contains(item.Model.CompositeRootNode.Reference))
                {
                    item.IsDeleted = true;
                    m_deletedNodeRefs.Add(item.Reference);
                    foreach (Node child in item.AllChildrenCopy)
                    {
                        DeleteCompositeRecursivelyAndReparentChildren(composite, child as Item);
                    }
                }
                else
                {
                    if (!m_previousSelectedNodesChildren.ContainsKey(item.Parent.Reference))
                    {
                        m_previousSelectedNodesChildren.Add(item.Parent.Reference, new List<NodeReference>());
                    }
                    m_previousSelectedNodesChildren[item.Parent.Reference].Add(item.Reference);
                    item.Parent = composite.Node.Parent;
                }
            }
        }

        /// <summary>
        /// Moves the selected node's non-deleted children to the given parent. The list is stored
        /// in the map before it is filled; it is the same object, so the map sees every child added
        /// afterwards.
        /// </summary>
        private void ReparentChildren(NodeReference selectedNodeRef, Node parent)
        {
            List<Node> children = selectedNodeRef.Node.AllChildrenCopy;
            if (children != null && children.Count > 0)
            {
                List<NodeReference> processedNodes = new List<NodeReference>();
                if (m_previousSelectedNodesChildren != null)
                {
                    m_previousSelectedNodesChildren.Add(selectedNodeRef, processedNodes);
                }
                foreach (Node child in children)
                {
                    if (!child.IsDeleted)
                    {
                        processedNodes.Add(child.Reference);
                        child.Parent = parent;
                    }
                }
            }
        }

        public bool Do()
        {
            // Refused while a drag is in progress.
            if (ManipulationsManager.GetInstance().IsDragEnabled) return false;

            // The selection is captured before it is cleared; Undo uses it to re-select.
            m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
            if (m_previousSelection.Count == 0) return false;

            ManipulationsManager.GetInstance().Select(null);
            GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);

            // Drops entries from any previous run so Undo only re-parents children moved by this
            // run.
            if (m_previousSelectedNodesChildren != null)
            {
                m_previousSelectedNodesChildren.Clear();
            }

            foreach (NodeReference nodeRef in m_previousSelection)
            {
                if (nodeRef != null && nodeRef.Node != null)
                {
                    if (m_deleteChildren)
                    {
                        DeleteRecursively(nodeRef.Node);
                    }
                    else
                    {
                        nodeRef.Node.IsDeleted = true;
                        m_deletedNodeRefs.Add(nodeRef);

                        Composite3dItem composite = nodeRef.Node as Composite3dItem;
                        if (composite != null)
                        {
                            foreach (Node child in composite.AllChildrenCopy)
                            {
                                DeleteCompositeRecursivelyAndReparentChildren(nodeRef, child as Item);
                            }
                        }
                        else
                        {
                            ReparentChildren(nodeRef, nodeRef.Node.Parent);
                        }
                    }

                    // Parent bounds are refreshed after the removal; parents with a negative m_id
                    // are skipped.
                    if (nodeRef.Node.Parent != null && nodeRef.Node.Parent.m_id >= 0)
                    {
                        nodeRef.Node.Parent.UpdateBounds(false, true);

                    }

                }
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            TurnoverController.GetInstance()?.UpdateTurnover(false);
            return true;
        }

        /// <summary>
        /// Each node is unflagged before its recorded children are re-attached to it. This only
        /// happens in non-recursive mode, where the map exists.
        /// </summary>
        public void Undo()
        {
            foreach (NodeReference nodeRef in m_deletedNodeRefs)
            {
                if (nodeRef != null && nodeRef.Node != null)
                {
                    nodeRef.Node.IsDeleted = false;
                }

                if (!m_deleteChildren)
                {
                    List<NodeReference> previousChildren = null;
                    if (nodeRef != null && m_previousSelectedNodesChildren.TryGetValue(nodeRef, out previousChildren))
                    {
                        foreach (NodeReference childRef in previousChildren)
                        {
                            childRef.Node.Parent = nodeRef.Node;
                        }
                    }
                }
            }

            // Replaces whatever is selected now with the selection from before the delete.
            ManipulationsManager manipMgr = ManipulationsManager.GetInstance();
            manipMgr.Select(null);
            foreach (NodeReference nodeRef in m_previousSelection)
            {
                if (nodeRef != null && nodeRef.Node != null)
                {
                    manipMgr.AddToSelection(nodeRef.Node);
                    if (nodeRef.Node.Parent != null && nodeRef.Node.Parent.m_id >= 0)
                    {
                        nodeRef.Node.Parent.UpdateBounds(false, true);
                    }
                }
            }

            // Emptied so the next Do records afresh and a later discard finds nothing to destroy.
            m_deletedNodeRefs.Clear();

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        /// <summary>
        /// Only nodes that are still flagged are destroyed, so a node un-deleted by other means
        /// survives.
        /// </summary>
        public void OnDiscardFromUndoHistory()
        {
            foreach (NodeReference nodeRef in m_deletedNodeRefs)
            {
                if (nodeRef != null && nodeRef.Node != null && nodeRef.Node.IsDeleted)
                {
                    nodeRef.Node.DestroySelf(true);
                }
            }
        }

        public void OnDiscardFromRedoHistory()
        {

        }
    }
}
