/*
 * Undoable command that aligns the selected nodes through the align gizmo, using a mode and a
 * side, then refreshes their bounds and the turnover view. Do reads back from the gizmo which
 * nodes it moved and where they stood before, then clears the gizmo's data. Those two lists are
 * therefore the only record Undo has, and it puts each node back at its stored position by index.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using UnityEngine;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Commands
{
    public class AlignCommand : ICommand
    {
        private const string m_name = "Align";

        private AlignMode m_alignMode;
        private string m_alignSide;
        private List<NodeReference> m_alignedNodes;
        /// <summary>
        /// Kept parallel to m_alignedNodes: entry i is the position that node i had before
        /// aligning.
        /// </summary>
        private List<Vector3> m_alignedNodesPreviousPositions;

        public AlignCommand() { }
        public AlignCommand(AlignMode alignMode, string alignSide)
        {
            m_alignMode = alignMode;
            m_alignSide = alignSide;
            m_alignedNodes = null;
            m_alignedNodesPreviousPositions = null;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> nodesToAlign = ManipulationsManager.GetInstance().SelectedNodes;
            if (nodesToAlign.Count == 0)
            {
                return false;
            }

            AlignGizmo alignGizmo = AlignGizmo.GetInstance();
            alignGizmo.Align(nodesToAlign, m_alignMode, m_alignSide);
            m_alignedNodes = alignGizmo.GetProcessedNodeRefs();
            m_alignedNodesPreviousPositions = alignGizmo.GetProcessedNodesPreviousPositions();
            // The results are copied out before this call, because it clears the gizmo's data.
            alignGizmo.ClearData();

            foreach (NodeReference nodeRef in m_alignedNodes)
            {
                nodeRef.Node.UpdateBoundsFull();
            }

            // The null-conditional skips the turnover update when no controller instance exists.
            TurnoverController.GetInstance()?.UpdateTurnover(false);

            return true;
        }

        public void Undo()
        {
            // Undo leaves Align mode for Select mode before moving the nodes back.
            if(ManipulationsManager.GetInstance().ManipMode == ManipMode.Align)
            {
                ManipulationsManager.GetInstance().ManipMode = ManipMode.Select;
            }

            for (int i = 0; i < m_alignedNodes.Count; i++)
            {
                Node node = m_alignedNodes[i].Node;
                node.Transform.position = m_alignedNodesPreviousPositions[i];
                node.UpdateBoundsFull();
            }

            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
