/*
 * Undoable command that stars or unstars the selected nodes through the HUD star icon controller.
 * The first Do applies the flag to each selected node and remembers, by reference, only the nodes
 * for which StarifyNode returned true. Later Do calls reapply the flag to just those nodes, and
 * Undo applies the opposite flag to them. When the command leaves either history, icons of the
 * remembered nodes that are marked deleted are destroyed.
 */
using LORREDOR.Command;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class StarifySelectionCommand : ICommand
    {
        private static String m_name = "StarifySelection";

        /// <summary>
        /// True to star, false to unstar. Undo uses the negation.
        /// </summary>
        private bool m_starify;
        /// <summary>
        /// Null until the first Do. References whose Node is null are skipped wherever the list is
        /// walked.
        /// </summary>
        private List<NodeReference> m_starifiedNodes;

        public StarifySelectionCommand()
        {

        }

        public StarifySelectionCommand(bool starify)
        {
            m_starify = starify;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if( m_starifiedNodes == null )
            {
                List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
                if (selectedNodes.Count == 0)
                {
                    // With nothing selected the command fails and the list stays null, so the next
                    // Do starts again from the selection.
                    return false;
                }

                m_starifiedNodes = new List<NodeReference>();
                HUDStarItemIconsController starItemIconsController = HUDStarItemIconsController.Instance;

                for (int i = 0; i < selectedNodes.Count; ++i)
                {
                    Node node = selectedNodes[i];
                    // Nodes for which StarifyNode returns false are left out, so Undo and redo
                    // never touch them.
                    if( node != null && starItemIconsController.StarifyNode(node, m_starify) )
                    {
                        m_starifiedNodes.Add(node.Reference);
                    }
                }
            }
            else
            {
                StarifyNodes(m_starify);
            }

            return true;
        }

        public void Undo()
        {
            StarifyNodes(!m_starify);
        }

        private void StarifyNodes( bool starify )
        {
            HUDStarItemIconsController starItemIconsController = HUDStarItemIconsController.Instance;
            for (int i = 0; i < m_starifiedNodes.Count; ++i)
            {
                NodeReference nodeRef = m_starifiedNodes[i];
                // References whose node no longer exists are skipped.
                if (nodeRef.Node != null)
                {
                    starItemIconsController.StarifyNode(nodeRef.Node, starify);
                }
            }
        }

        private void CleanDeletedStarItemIcons()
        {
            HUDStarItemIconsController starItemIconsController = HUDStarItemIconsController.Instance;
            for (int i = 0; i < m_starifiedNodes.Count; ++i)
            {
                NodeReference nodeRef = m_starifiedNodes[i];
                if (nodeRef.Node != null)
                {
                    HUDStarItemIcon nodeStarIcon = starItemIconsController.GetNodeStarIcon(nodeRef.Node, true);
                    // Only icons flagged IsDeleted are destroyed. Other icons stay.
                    if( nodeStarIcon != null && nodeStarIcon.IsDeleted )
                    {
                        starItemIconsController.DestroyIcon(nodeStarIcon);
                    }
                }
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            CleanDeletedStarItemIcons();
        }

        public void OnDiscardFromRedoHistory()
        {
            CleanDeletedStarItemIcons();
        }
    }
}
