/*
 * Locks every selected item that is not already locked, along with the unlocked members of any
 * group such an item belongs to, and then clears the selection. Do records both the prior
 * selection and exactly which nodes it switched to locked. Undo reads those two lists, unlocks
 * only the recorded nodes and rebuilds the earlier selection.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class LockCommand : ICommand
    {
        private static readonly string m_name = "Lock";

        private List<NodeReference> m_previousSelection;
        /// <summary>
        /// Holds only nodes this Do switched from unlocked to locked, so Undo leaves previously
        /// locked items locked.
        /// </summary>
        private List<NodeReference> m_lockedNodeRefs;

        public LockCommand()
        {
            m_lockedNodeRefs = new List<NodeReference>();
        }

        #region ICommand
        
        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
            if (m_previousSelection.Count == 0)
            {
                // With an empty selection nothing is locked, false is returned and
                // m_lockedNodeRefs keeps its earlier contents.
                return false;
            }

            // Cleared on each run so a redo records the nodes afresh instead of appending
            // duplicates.
            m_lockedNodeRefs.Clear();
            
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference refnode = m_previousSelection[i];
                Item item = refnode.Node as Item;
                if (item != null && !item.Model.IsLocked)
                {
                    item.Model.IsLocked = true;
                    m_lockedNodeRefs.Add(refnode);

                    // Group members are locked even when not selected; a member that is also
                    // selected is recorded once, because the IsLocked check skips it the second
                    // time.
                    if (item.IsInGroup)
                    {
                        List<NodeReference> groupNodeReferences = item.GroupNodeRefs;
                        for (int j = 0; j < groupNodeReferences.Count; ++j)
                        {
                            NodeReference groupRefNode = groupNodeReferences[j];
                            Item groupItem = groupRefNode.Node as Item;
                            // Protect against missing and already locked nodes
                            if (groupItem != null && !groupItem.Model.IsLocked)
                            {
                                groupItem.Model.IsLocked = true;
                                m_lockedNodeRefs.Add(groupRefNode);
                            }
                        }
                    }
                }
            }
            
            ManipulationsManager.GetInstance().Select(null);
            return true;
        }

        public void Undo()
        {
            for (int i = 0; i < m_lockedNodeRefs.Count; ++i)
            {
                Item item = m_lockedNodeRefs[i].Node as Item;
                // A reference whose node no longer resolves to an Item yields null and is skipped.
                if (item != null && item.Model.IsLocked)
                {
                    item.Model.IsLocked = false;
                }
            }
            
            ManipulationsManager manager = ManipulationsManager.GetInstance();
            manager.Select(null);
            
            // Rebuilds the selection from before Do, skipping references whose node is gone.
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference noderef = m_previousSelection[i];
                if (noderef.Node != null)
                {
                    manager.AddToSelection(noderef.Node);
                }
            }
        }
        #endregion
        
        #region RedoUndoAction
        public void OnDiscardFromUndoHistory()
        {}

        public void OnDiscardFromRedoHistory()
        {}
        #endregion
    }
}
