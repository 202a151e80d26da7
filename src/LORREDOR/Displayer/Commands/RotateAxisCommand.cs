/*
 * Moves the up-axis mapping of each qualifying selected item to the next value, and restores each
 * item's previous mapping on undo. Do walks the manager's selected nodes and skips non-items and
 * multi-shape items. It unwraps a composite 3D item to its single child, records that item's
 * current mapping by reference, and applies the next mapping, wrapping past the last one. If the
 * push-pull gizmo is active on the item, it is switched off around the change and back on
 * afterwards. Undo replays the recorded mappings with the same gizmo handling.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Commands
{
    public class RotateAxisCommand : Command.ICommand
    {
        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;

            if (selectedNodes.Count <= 0)
            {
                return false;
            }

            // The map is reused across redos; clearing it makes Undo restore only the items
            // changed by the latest Do.
            if (m_itemsPreviousUpAxisMapping != null)
            {
                m_itemsPreviousUpAxisMapping.Clear();
            }
            else
            {
                m_itemsPreviousUpAxisMapping = new Dictionary<NodeReference, UpAxisMapping>();
            }

            for (int iNode = 0; iNode < selectedNodes.Count; ++iNode)
            {
                Item item = selectedNodes[iNode] as Item;

                // Do not allow rotation for MultiShapeItem yet
                if (item ==  null || item is MultiShapeItem)
                {
                    continue;
                }

                // A composite is rotated through its child, and only when it has exactly one
                // child; composites with no children or several are skipped.
                if (item is Composite3dItem)
                {
                    if (item.ChildCount == 0 || item.ChildCount > 1)
                    {
                        continue;
                    }

                    item = item.Children[0] as Item;

                    if (item == null)
                    {
                        continue;
                    }
                }

                UpAxisMapping previousAxisMapping = item.Model.UpAxisMapping;
                // Keyed by the reference of the item actually changed, which for a composite is
                // its child rather than the selected node.
                m_itemsPreviousUpAxisMapping.Add(item.Reference, previousAxisMapping);

                // The next mapping is the next enum value. At COUNT it wraps to Right, so after
                // wrapping, only values from Right up to COUNT-1 are visited and any values
                // ordered before Right drop out of the cycle.
                int newAxisMappingAsInt = (int)previousAxisMapping;
                ++newAxisMappingAsInt;

                if (newAxisMappingAsInt >= (int)UpAxisMapping.COUNT)
                {
                    newAxisMappingAsInt = (int)UpAxisMapping.Right;
                }

                // The gizmo is switched off only when it is active on this item, and it is
                // switched back on right after the change. The gizmo state of other items is
                // untouched.
                bool isItemPushPullTarget = PushPullGizmo.GetInstance().IsActive() && PushPullGizmo.GetInstance().AffectedNode == item;

                if (isItemPushPullTarget)
                {
                    PushPullGizmo.GetInstance().Deactivate();
                }

                item.SetUpAxis((UpAxisMapping) newAxisMappingAsInt, true);

                if (isItemPushPullTarget)
                {
                    PushPullGizmo.GetInstance().Activate();
                }
            }

            // Fails when no selected node qualified, which reports that nothing was changed.
            if (m_itemsPreviousUpAxisMapping == null || m_itemsPreviousUpAxisMapping.Count == 0)
            {
                return false;
            }

            return true;
        }

        public void Undo()
        {
            // Undo walks only the recorded items and casts each reference's node back to an Item.
            foreach (KeyValuePair<NodeReference, UpAxisMapping> entry in m_itemsPreviousUpAxisMapping)
            {
                Item item = entry.Key.Node as Item;
                bool isItemPushPullTarget = PushPullGizmo.GetInstance().IsActive() && PushPullGizmo.GetInstance().AffectedNode == item;

                if (isItemPushPullTarget)
                {
                    PushPullGizmo.GetInstance().Deactivate();
                }

                item.SetUpAxis(entry.Value, true);

                if (isItemPushPullTarget)
                {
                    PushPullGizmo.GetInstance().Activate();
                }
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "RotateAxis";

        Dictionary<NodeReference, UpAxisMapping> m_itemsPreviousUpAxisMapping;
    }
}
