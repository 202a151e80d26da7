/*
 * Replaces the manipulation manager's selection with one node, or clears it when the node is null,
 * and brings back the previous selection and pick info on undo. Do stores the manager's selected
 * node references. On its first run it also records the current and last pick info, and on redos
 * it pushes that recorded pick info back before selecting. Undo clears the selection, re-adds each
 * stored node that still exists, drops references whose nodes are gone, and restores the last pick
 * info.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// define a select action
    /// </summary>
    public class SelectCommand : Command.ICommand
    {
        public SelectCommand()
        {
        }
        
        public SelectCommand(Node node)
        {
            // A null node is allowed and means that the selection is cleared.
            m_nodeRef = (node != null) ? node.Reference : null;
            m_previousSelection = null;
            m_lastPickInfo = new PickInfo();
            m_pickInfo = new PickInfo();
            m_lastPickInfoSaved = false;
        }
        
        public string GetName()
        {
            return m_name;
        }
        
        public bool Do()
        {
            // Fails only when a node was given and no longer exists; a null reference is the
            // clear-selection case and carries on.
            if (m_nodeRef != null && m_nodeRef.Node == null)
            {
                return false;
            }

            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

            // Read on every Do, so a redo records the selection as it stands at that moment.
            m_previousSelection = manipulationsManager.SelectedNodeRefs;

            if (!m_lastPickInfoSaved)
            {
                m_pickInfo.Set(manipulationsManager.GetPickInfo());
                m_lastPickInfo.Set(manipulationsManager.GetLastPickInfo());
                m_lastPickInfoSaved = true;
            }
            else
            {
                manipulationsManager.SetPickInfo(m_pickInfo);
            }

            if (m_nodeRef != null && m_nodeRef.Node != null)
            {
                manipulationsManager.Select(m_nodeRef.Node);
            }
            else
            {
                manipulationsManager.Select(null);
            }

            return true;
        }

        public void Undo()
        {
            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            manipulationsManager.Select(null);

            List<NodeReference> deletedReferences = new List<NodeReference>();

            // Nodes that still exist are re-added one at a time, in the stored order.
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                var nodeRef = m_previousSelection[i];
                if (nodeRef != null && nodeRef.Node != null)
                {
                    manipulationsManager.AddToSelection(nodeRef.Node);
                }
                else
                {
                    deletedReferences.Add(nodeRef);
                }
            }

            // Dead references are removed after the loop, because removing them during the indexed
            // loop would skip entries.
            for (int i = 0; i < deletedReferences.Count; ++i)
            {
                m_previousSelection.Remove(deletedReferences[i]);
            }

            manipulationsManager.SetPickInfo(m_lastPickInfo);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "Select";

        private NodeReference m_nodeRef;
        private List<NodeReference> m_previousSelection;
        private PickInfo m_lastPickInfo;
        private PickInfo m_pickInfo;
        private bool m_lastPickInfoSaved;
    }
}
