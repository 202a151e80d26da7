/*
 * Undoable command that makes every hidden scene node visible and can hide exactly those nodes
 * again. Do scans all nodes and skips any with a negative m_id, any already visible and any
 * deleted. It shows the rest with a full bounds update and records references to them. Undo hides
 * the recorded nodes that still exist.
 */
using LORREDOR.Command;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class UnhideAllCommand : ICommand
    {
        public static String m_name = "UnhideAll";

        private List<NodeReference> m_enabledNodesRefs;

        public UnhideAllCommand()
        {
            m_enabledNodesRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Cleared on each Do so that a redo records the hidden nodes afresh.
            m_enabledNodesRefs.Clear();

            List<Node> allNodes = SceneManager.GetInstance().GetAllNodes();
            for (int i = 0; i < allNodes.Count; ++i)
            {
                Node node = allNodes[i];
                if (node.m_id < 0 || node.IsVisible || node.IsDeleted)
                {
                    continue;
                }

                node.IsVisible = true;
                node.UpdateBoundsFull();

                m_enabledNodesRefs.Add(node.Reference);
            }

            return true;
        }

        public void Undo()
        {
            for (int i = 0; i < m_enabledNodesRefs.Count; ++i)
            {
                NodeReference nodeRef = m_enabledNodesRefs[i];
                if (nodeRef.Node != null)
                {
                    nodeRef.Node.IsVisible = false;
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
