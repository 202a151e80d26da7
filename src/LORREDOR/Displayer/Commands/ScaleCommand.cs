/*
 * Multiplies each selected node's asset local scale component by component by a scale vector, and
 * restores the saved scales on undo. Do saves one previous scale per selected node, in selection
 * order. Undo reads the selection again and restores the scales by position, so the selection must
 * hold the same nodes in the same order when Undo runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class ScaleCommand : Command.ICommand
    {
        public ScaleCommand() { }

        public ScaleCommand(Vector3 scale)
        {
            m_scale = scale;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;

            if (selectedNodes.Count == 0)
            {
                return false;
            }

            // A new array is made on each Do, sized to the selection at that moment.
            m_previousLocalScales = new Vector3[selectedNodes.Count];

            for (int iNode = 0; iNode < selectedNodes.Count; ++iNode)
            {
                Node node = selectedNodes[iNode];
                Vector3 previousLocalScale = node.AssetLocalScale;
                m_previousLocalScales[iNode] = previousLocalScale;

                // The product is taken per component: a scale of (2,1,4) with a factor of
                // (0.5,3,1) gives (1,3,4).
                Vector3 lastDeltaScaleToApply = Vector3.Scale(previousLocalScale, m_scale);
                node.AssetLocalScale = lastDeltaScaleToApply;
                node.UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
         
            for (int iNode = 0; iNode < selectedNodes.Count; ++iNode)
            {
                Node node = selectedNodes[iNode];
                // Index i must match the node that was i-th in the selection when Do ran.
                node.AssetLocalScale = m_previousLocalScales[iNode];
                node.UpdateBoundsFull();
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "Scale";

        private Vector3 m_scale;
        private Vector3[] m_previousLocalScales;
    }
}
