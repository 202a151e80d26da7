/*
 * Hides every visible node in the scene except the selected nodes and their subtrees, recording
 * what it hid so Undo can show those nodes again.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Commands
{
    public class HideOthersCommand : LORREDOR.Command.ICommand
    {
        public static string m_name = "HideOthers";

        private List<NodeReference> m_disabledNodesRefs;


        public HideOthersCommand()
        {
            m_disabledNodesRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Recursion stops at a selected node, so its subtree keeps its visibility. A node with
        /// m_id -1 is never hidden itself, but its children are still visited.
        /// </summary>
        private void DeactivateRecursively(Node node)
        {
            if (!ManipulationsManager.GetInstance().SelectedNodes.Contains(node))
            {
                if (node.m_id != -1)
                {
                    if (node.IsVisible)
                    {
                        node.IsVisible = false;
                        m_disabledNodesRefs.Add(node.Reference);
                    }
                }

                List<Node> children = node.ChildrenCopy;
                for (int i = 0; i < children.Count; ++i)
                {
                    DeactivateRecursively(children[i]);
                }
            }
        }


        public bool Do()
        {
            // Cleared so Undo only re-shows nodes hidden by this run.
            m_disabledNodesRefs.Clear();
            
            Node root = SceneManager.GetInstance().GetRootNode();

            DeactivateRecursively(root);

            // Returns false when nothing was visible to hide.
            if (m_disabledNodesRefs.Count == 0) return false;
            return true;
        }

        public void Undo()
        {
            // Only nodes that still exist are shown again.
            for (int i = 0; i < m_disabledNodesRefs.Count; ++i)
            {
                NodeReference nodeRef = m_disabledNodesRefs[i];
                if (nodeRef.Node != null)
                {
                    nodeRef.Node.IsVisible = true;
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
