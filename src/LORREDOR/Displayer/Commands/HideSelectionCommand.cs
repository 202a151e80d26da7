/*
 * Hides the selected nodes and all their descendants and clears the selection. Undo shows the
 * hidden nodes again and restores the previous selection.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Commands
{
    public class HideSelectionCommand : LORREDOR.Command.ICommand
    {
        public static string m_name = "HideSelection";

        private List<NodeReference> m_disabledNodesRefs;
        private List<NodeReference> m_previousSelection;


        public HideSelectionCommand()
        {
            m_disabledNodesRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Children are handled before the node itself. Only nodes that were visible are recorded,
        /// so Undo leaves nodes that were already hidden as they were.
        /// </summary>
        private void DeactivateRecursively(Node node)
        {
            List<Node> nodeChildren = node.ChildrenCopy;
            for (int i = 0; i < nodeChildren.Count; ++i)
            {
                DeactivateRecursively(nodeChildren[i]);
            }

            if (node.IsVisible)
            {
                node.IsVisible = false;
                m_disabledNodesRefs.Add(node.Reference);
            }
        }

        public bool Do()
        {
            // Refused while a drag is in progress.
            if (ManipulationsManager.GetInstance().IsDragEnabled) return false;

            // Captured before the selection is cleared; Undo re-selects from it.
            m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
            if (m_previousSelection.Count == 0) return false;
            ManipulationsManager.GetInstance().Select(null);

            // Cleared so Undo only re-shows nodes hidden by this run.
            m_disabledNodesRefs.Clear();

            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference nodeRef = m_previousSelection[i];
                if (nodeRef != null && nodeRef.Node != null)
                {
                    DeactivateRecursively(nodeRef.Node);
                }             
            }

            return true;
        }

        public void Undo()
        {
            // Shows again only the nodes this command hid that still exist.
            for (int i = 0; i < m_disabledNodesRefs.Count; ++i)
            {
                NodeReference nodeRef = m_disabledNodesRefs[i];
                if (nodeRef.Node != null)
                {
                    nodeRef.Node.IsVisible = true;
                }
            }

            ManipulationsManager manipMgr = ManipulationsManager.GetInstance();
            manipMgr.Select(null);
            // Rebuilds the selection from the saved references, skipping nodes that are gone.
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference nodeRef = m_previousSelection[i];
                if (nodeRef.Node != null)
                {
                    manipMgr.AddToSelection(nodeRef.Node);
                }
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()

        {

        }

    }
}
