/*
 * Merges the selected nodes and all their descendants into one group. Do first dissolves any group
 * that a selected node or a descendant belongs to, saving a copy of each dissolved group's member
 * list. It then passes every node to Group with one shared list that grows as nodes are added.
 * Undo dissolves the group of the first selected node, regroups each saved list, and restores the
 * selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class GroupCommand : LORREDOR.Command.ICommand
    {
        static string m_name = "Group";

        /// <summary>
        /// One saved member list per group that Do dissolved, replayed by Undo.
        /// </summary>
        private List<List<NodeReference>> m_previousGroupsNodeRefs;

        public GroupCommand()
        {
            m_previousGroupsNodeRefs = new List<List<NodeReference>>();
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            ManipulationsManager manipMgr = ManipulationsManager.GetInstance();

            List<NodeReference> nodeRefs = manipMgr.SelectedNodeRefs;
            if (nodeRefs.Count == 0)
            {
                return false;
            }

            // A single selected node that counts as one item is refused, since there is nothing to
            // merge.
            if (nodeRefs.Count == 1)
            {
                Node selectedNode = nodeRefs[0].Node;
                int selectionCount = 0;
                selectedNode.GetItemsCountRecursive(ref selectionCount, false, false, true);
                if (selectionCount == 1)
                {
                    return false;
                }
            }

            // Saved groups from a previous run are discarded before this run records its own.
            m_previousGroupsNodeRefs.Clear();

            List<NodeReference> groupNodes = new List<NodeReference>();

            for (int i = 0; i < nodeRefs.Count; ++i)
            {
                NodeReference selectionNodeRef= nodeRefs[i];
                UngroupRecursively(selectionNodeRef);
                SetNodeInGroupRecursively(selectionNodeRef, groupNodes);
            }

            // After grouping, the first originally selected node becomes the selection.
            manipMgr.Select(nodeRefs[0].Node);

            return true;
        }

        private void UngroupRecursively(NodeReference nodeRef)
        {
            if (nodeRef.Node.IsInGroup)
            {
                // A copy is saved, so the record keeps every member after the nodes are ungrouped.
                List<NodeReference> previousGroupNodeRefs = new List<NodeReference>(nodeRef.Node.GroupNodeRefs);
                m_previousGroupsNodeRefs.Add(previousGroupNodeRefs);
                for (int i = 0; i < previousGroupNodeRefs.Count; ++i)
                {
                    previousGroupNodeRefs[i].Node.Ungroup();
                }
            }

            List<Node> children = nodeRef.Node.Children;
            for (int i = 0; i < children.Count; ++i)
            {
                UngroupRecursively(children[i].Reference);
            }
        }

        /// <summary>
        /// The same groupNodes list is appended to and passed to every node, parents before
        /// children, across all selected subtrees.
        /// </summary>
        private void SetNodeInGroupRecursively(NodeReference nodeRef, List<NodeReference> groupNodes)
        {
            groupNodes.Add(nodeRef);
            nodeRef.Node.Group(groupNodes);

            List<Node> children = nodeRef.Node.Children;
            for (int i = 0; i < children.Count; ++i)
            {
                SetNodeInGroupRecursively(children[i].Reference, groupNodes);
            }
        }

        public void Undo()
        {
            ManipulationsManager manipMgr = ManipulationsManager.GetInstance();

            // At this point the selection is what Do left, or whatever the user selected since.
            List<NodeReference> previousSelectionRefs = manipMgr.SelectedNodeRefs;

            if (previousSelectionRefs.Count > 0)
            {
                List<NodeReference> prevGroupRefs = new List<NodeReference>(previousSelectionRefs[0].Node.GroupNodeRefs);
                if (prevGroupRefs != null && prevGroupRefs.Count > 0)
                {
                    for (int i = 0; i < prevGroupRefs.Count; ++i)
                    {
                        prevGroupRefs[i].Node.Ungroup();
                    }
                }
            }
            else
            {
                // With nothing selected, Undo stops here and the dissolved groups are not
                // restored.
                Logger.LogError("Selection is undefined\n");
                return;
            }

            for (int i = 0; i < m_previousGroupsNodeRefs.Count; ++i)
            {
                List<NodeReference> prevGroupRefs = m_previousGroupsNodeRefs[i];
                for (int j = 0; j < prevGroupRefs.Count; ++j)
                {
                    // Each member receives the same saved list, rebuilding the group as it was
                    // before Do.
                    prevGroupRefs[j].Node.Group(prevGroupRefs);
                }
            }

            manipMgr.Select(null);
            for (int i = 0; i < previousSelectionRefs.Count; ++i)
            {
                manipMgr.AddToSelection(previousSelectionRefs[i].Node);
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
