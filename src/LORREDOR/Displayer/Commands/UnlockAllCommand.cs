/*
 * Undoable command that unlocks every locked item in the scene. Do walks the tree depth first from
 * the root node, clears IsLocked on each locked item's model and records a reference to that item.
 * Undo locks the recorded items again. Do returns false when nothing was locked.
 */
using LORREDOR.Command;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class UnlockAllCommand : ICommand
    {
        private static String m_name = "UnlockAll";

        private List<NodeReference> m_unlockedNodeRefs;

        public UnlockAllCommand()
        {
            m_unlockedNodeRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Treats every visited node, the root included, as an Item, and recurses into all children
        /// whether or not the node itself was locked.
        /// </summary>
        public void UnlockRecursively(Node node)
        {
            Item item = node as Item;
            if (item.Model.IsLocked)
            {
                item.Model.IsLocked = false;

                m_unlockedNodeRefs.Add(item.Reference);
            }

            List<Node> children = node.Children;
            for (int i = 0; i < children.Count; ++i)
            {
                UnlockRecursively(children[i]);
            }
        }

        public bool Do()
        {
            Node node = SceneManager.GetInstance().GetRootNode();

            // Cleared on each Do so that a redo records the items that are locked at that moment.
            m_unlockedNodeRefs.Clear();

            UnlockRecursively( node );

            if( m_unlockedNodeRefs.Count == 0 )
            {
                return false;
            }

            return true;
        }

        public void Undo()
        {
            for (int i = 0; i < m_unlockedNodeRefs.Count; ++i)
            {
                Item item = m_unlockedNodeRefs[i].Node as Item;
                item.Model.IsLocked = true;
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
