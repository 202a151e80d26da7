/*
 * Undoable command that records a clone of the selection that the manipulations manager has
 * already made. The constructor takes both the cloned nodes and the selection they came from.
 * Because the clones already exist, the first Do only refreshes the scene item count. Undo marks
 * each clone and its descendants deleted and reselects the originals; redo un-deletes those same
 * nodes and reselects the clones. If the undo is never redone, the clones are destroyed when the
 * command leaves the redo history.
 */
using System.Collections.Generic;

using LORREDOR.Command;
using LORREDOR.UI.Interface;

namespace LORREDOR.Displayer.Commands
{
    class CloneSelectionCommand : ICommand
    {
        private const string m_name = "CloneSelection";

        /// <summary>
        /// The clones and the selection they came from are both captured from the manager when the
        /// command is built.
        /// </summary>
        private List<NodeReference> m_clonedSelection;
        private List<NodeReference> m_onCloneSelection;
        /// <summary>
        /// Null until the first Undo. It then holds each clone and descendant that was marked
        /// deleted, and Do uses a non-null list to recognise a redo.
        /// </summary>
        private List<NodeReference> m_deletedNodeRefs;

        public CloneSelectionCommand()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();
            m_clonedSelection = manip.GetClonedSelection();
            m_onCloneSelection = manip.GetOnCloneSelection();
            m_deletedNodeRefs = null;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Nothing was cloned when the command was built, so there is nothing to record.
            if (m_clonedSelection == null)
            {
                Logger.LogError("Issued CloneSelection command while nothing is cloned!\n");
                return false;
            }

            if (m_deletedNodeRefs != null)
            {
                for (int i = 0; i < m_deletedNodeRefs.Count; i++)
                {
                    m_deletedNodeRefs[i].Node.IsDeleted = false;
                }

                ManipulationsManager manip = ManipulationsManager.GetInstance();
                manip.Select(null);
                for (int i = 0; i < m_clonedSelection.Count; i++)
                {
                    Node nodeClone = m_clonedSelection[i].Node;
                    manip.AddToSelection(nodeClone);
                }
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            return true;
        }

        /// <summary>
        /// Walks the clone's subtree depth first, hiding each node and recording it, so later undo
        /// and redo calls flip exactly the same set.
        /// </summary>
        private void DeleteCloneRecursively(Node node)
        {
            node.IsDeleted = true;
            m_deletedNodeRefs.Add(node.Reference);

            List<Node> children = node.ChildrenCopy;
            for (int i = 0; i < children.Count; i++)
            {
                DeleteCloneRecursively(children[i]);
            }
        }

        public void Undo()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();
            manip.Select(null);

            // The first Undo collects the subtree; later ones reuse the recorded list.
            if (m_deletedNodeRefs == null)
            {
                m_deletedNodeRefs = new List<NodeReference>();

                for (int i = 0; i < m_clonedSelection.Count; i++)
                {
                    Node nodeClone = m_clonedSelection[i].Node;
                    DeleteCloneRecursively(nodeClone);
                }
            }
            else
            {
                for (int i = 0; i < m_deletedNodeRefs.Count; i++)
                {
                    m_deletedNodeRefs[i].Node.IsDeleted = true;
                }
            }

            for (int i = 0; i < m_onCloneSelection.Count; i++)
            {
                Node nodeOriginal = m_onCloneSelection[i].Node;
                manip.AddToSelection(nodeOriginal);
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory()
        {
            if (m_clonedSelection != null)
            {
                for (int i = 0; i < m_clonedSelection.Count; i++)
                {
                    var nodeRef = m_clonedSelection[i];
                    // Clones whose node is already gone are skipped.
                    if (nodeRef.Node != null)
                    {
                        nodeRef.Node.DestroyRecursively(false);
                    }
                }
            }
        }
    }
}
