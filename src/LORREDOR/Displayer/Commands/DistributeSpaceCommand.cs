/*
 * Spaces the selected nodes along a named side through the SpacingGizmo singleton. Undo puts each
 * processed node back at the position the gizmo recorded. The processed references and their
 * previous positions are captured only on the first Do, so after a redo Undo still returns to the
 * positions from before the first run. The gizmo's data is cleared after every run.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Displayer.Turnover;
using LORREDOR.Displayer.UI;

namespace LORREDOR.Displayer.Commands
{
    public class DistributeSpaceCommand : LORREDOR.Command.ICommand
    {
        static string m_name = "DistributeSpace";

        string m_distributeSideName;
        /// <summary>
        /// Parallel to m_processedNodesPreviousPositions: entry i of one matches entry i of the
        /// other.
        /// </summary>
        List<NodeReference> m_processedNodes;
        List<Vector3> m_processedNodesPreviousPositions;
        bool m_overrideSortingBySize;

        /// <summary>
        /// Leaves m_processedNodes null; the capture in Do fills it on the first run.
        /// </summary>
        public DistributeSpaceCommand() { }

        public DistributeSpaceCommand(string distributeSpaceSideName, bool overrideSortingBySize = false)
        {
            m_distributeSideName = distributeSpaceSideName;
            m_processedNodes = null;
            m_processedNodesPreviousPositions = null;
            m_overrideSortingBySize = overrideSortingBySize;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count == 0) return false;

            SpacingGizmo spacingGizmo = SpacingGizmo.GetInstance();
            spacingGizmo.Distribute(selectedNodes, m_distributeSideName, m_overrideSortingBySize);

            // Captured on the first run only; a redo keeps the original pre-distribute positions.
            if (m_processedNodes == null)
            {
                m_processedNodes = spacingGizmo.GetProcessedNodeRefs();
                m_processedNodesPreviousPositions = spacingGizmo.GetProcessedNodesPreviousPositions();
            }
            spacingGizmo.ClearData();

            foreach (NodeReference nodeRef in m_processedNodes)
            {
                nodeRef.Node.UpdateBoundsFull();
            }

            TurnoverController.GetInstance()?.UpdateTurnover(false);
            return true;
        }

        public void Undo()
        {
            // Leaves spacing mode before the nodes are moved back.
            if (ManipulationsManager.GetInstance().ManipMode == ManipMode.Spacing)
            {
                ManipulationsManager.GetInstance().ManipMode = ManipMode.Select;
            }

            for (int i = 0; i < m_processedNodes.Count; ++i)
            {
                NodeReference nodeRef = m_processedNodes[i];
                // Only the world position is restored; rotation is not changed by this undo.
                nodeRef.Node.Transform.position = m_processedNodesPreviousPositions[i];
                nodeRef.Node.UpdateBoundsFull();
            }

            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory()
        {

        }

        public void OnDiscardFromRedoHistory()
        {

        }
    }
}
