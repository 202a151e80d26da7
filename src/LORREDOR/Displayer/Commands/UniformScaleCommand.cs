/*
 * Undoable command that multiplies the asset local scale of each selected node by one factor on
 * all three axes. Do saves each node's previous scale, by position, alongside a copy of the
 * selection. Undo writes those scales back to the same nodes, whatever the selection is by then.
 */
using LORREDOR.Command;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class UniformScaleCommand : ICommand
    {
        private static String m_name = "UniformScale";

        private float m_scaleFactor;
        private Vector3[] m_previousLocalScales;
        /// <summary>
        /// Copy of the selection taken at Do time. Its order matches m_previousLocalScales.
        /// </summary>
        private List<Node> m_scaledNodes;

        public UniformScaleCommand()
        {

        }

        public UniformScaleCommand(float scaleFactor)
        {
            m_scaleFactor = scaleFactor;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if( selectedNodes.Count == 0 )
            {
                return false;
            }

            m_previousLocalScales = new Vector3[selectedNodes.Count];
            m_scaledNodes = new List<Node>(selectedNodes);

            Vector3 scaleMutliplier = m_scaleFactor * Vector3.one;

            for (int i = 0; i < selectedNodes.Count; ++i)
            {
                Node node = selectedNodes[i];
                Vector3 newLocalScale = node.AssetLocalScale;
                m_previousLocalScales[i] = newLocalScale;

                // The scaling is component-wise: a factor of 2 turns (1, 1, 0.5) into (2, 2, 1).
                newLocalScale.Scale(scaleMutliplier);
                node.AssetLocalScale = newLocalScale;
            }

            return true;
        }

        public void Undo()
        {
            // Uses the nodes saved by Do, not the current selection.
            List<Node> selectedNodes = m_scaledNodes;

            for (int i = 0; i < selectedNodes.Count; ++i)
            {
                Node node = selectedNodes[i];
                node.AssetLocalScale = m_previousLocalScales[i];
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
