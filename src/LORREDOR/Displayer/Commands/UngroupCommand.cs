/*
 * Undoable command that ungroups every group containing a selected node. Do copies each such
 * group's member references, calls Ungroup on every member and then rebuilds the selection from
 * the same nodes. Undo regroups each saved member list and selects the first selected node. The
 * saved group lists are cleared at the start of every Do, so a redo records the groups as they
 * stand at that moment.
 */
using LORREDOR.Command;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class UngroupCommand : ICommand
    {
        private static String m_name = "Ungroup";

        /// <summary>
        /// One list of member references for each group that Do broke up.
        /// </summary>
        private List<List<NodeReference>> m_previousGroupNodes;

        public UngroupCommand()
        {
            m_previousGroupNodes = new List<List<NodeReference>>();
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            List<NodeReference> selectedNodeRefs = manipulationsManager.SelectedNodeRefs;
            if (selectedNodeRefs.Count == 0)
            {
                return false;
            }

            m_previousGroupNodes.Clear();
            for (int i = 0; i < selectedNodeRefs.Count; ++i)
            {
                NodeReference nodeRef = selectedNodeRefs[i];
                if (nodeRef.Node.IsInGroup)
                {
                    // The member list is copied before ungrouping, because Undo needs the
                    // membership after the nodes have left the group.
                    List<NodeReference> groupNodes = new List<NodeReference>( nodeRef.Node.GroupNodeRefs );
                    m_previousGroupNodes.Add(groupNodes);

                    for (int j = 0; j < groupNodes.Count; ++j)
                    {
                        // Every member of the group is ungrouped, not only the selected node.
                        groupNodes[j].Node.Ungroup();
                    }
                }
            }

            // The selection is cleared and then refilled node by node from the saved references.
            manipulationsManager.Select(null);

            for ( int i = 0; i < selectedNodeRefs.Count; ++i )
            {
                NodeReference nodeRef = selectedNodeRefs[i];
                manipulationsManager.AddToSelection(nodeRef.Node);
            }

            return true;
        }

        public void Undo()
        {
            for (int i = 0; i < m_previousGroupNodes.Count; ++i)
            {
                List<NodeReference> groupNodes = m_previousGroupNodes[i];

                for (int j = 0; j < groupNodes.Count; ++j)
                {
                    // Each member is handed the whole saved member list, so the group is re-formed
                    // as it was recorded.
                    groupNodes[j].Node.Group(groupNodes);
                }
            }

            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            if (manipulationsManager != null)
            {
                Node selectionNode = null;
                if( manipulationsManager.SelectedNodes != null && manipulationsManager.SelectedNodes.Count > 0 )
                {
                    selectionNode = manipulationsManager.SelectedNodes[0];
                }

                // Select is called with the first selected node, or with null when nothing is
                // selected.
                manipulationsManager.Select(selectionNode);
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
