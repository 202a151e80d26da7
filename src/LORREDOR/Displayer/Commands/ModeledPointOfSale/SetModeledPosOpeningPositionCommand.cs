/*
 * Do resolves and caches the modifier, finds the opening whose attached node matches, records the
 * old anchor once and applies the new one; Undo finds the opening again and reapplies the recorded
 * anchor. Both paths move the node and then notify the opening and the modifier through
 * SetOpeningPosition, so all three stay in step.
 */
using LORREDOR.Command;
using System;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    /// <summary>
    /// Moves a wall opening (the item attached to the wall) to a position on its wall.
    /// The position before the command is the current anchor of the opening item.
    /// </summary>
    public class SetModeledPosOpeningPositionCommand : ICommand
    {
        private static String m_name = "SetModeledPosOpeningPosition";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        /// <summary>
        /// Kept as a reference rather than the node itself and resolved again on each lookup
        /// through its Node property.
        /// </summary>
        private NodeReference m_attachedNodeRef;
        private Vector3 m_position;
        private Vector3 m_previousPosition;
        /// <summary>
        /// Set by the first successful Do only, so a redo after an undo keeps the anchor recorded
        /// before the very first move.
        /// </summary>
        private bool m_isPreviousPositionSet;

        private ModeledPointOfSaleModifier m_modifier;

        public SetModeledPosOpeningPositionCommand()
        {

        }

        public SetModeledPosOpeningPositionCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, Node attachedNode, Vector3 position)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            // A null node leaves the reference null, and GetOpening then returns null so Do fails
            // and logs.
            m_attachedNodeRef = attachedNode != null ? attachedNode.Reference : null;
            m_position = position;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_modeledPosItem == null)
            {
                Logger.LogError("Modeled POS item is undefined\n");
                return false;
            }

            if (m_modifier == null)
            {
                // Taken from the model's first modifier and cached; Undo and GetOpening use this
                // cached value, so they require an earlier Do that got this far.
                m_modifier = (m_modeledPosItem.Model as ModifiableItemModel).Modifiers[0] as ModeledPointOfSaleModifier;
                if (m_modifier == null)
                {
                    Logger.LogError("ModeledPointOfSaleModifier is undefined\n");
                    return false;
                }
            }

            ControlOpening opening = GetOpening();
            if (opening == null)
            {
                Logger.LogError("Control opening is undefined\n");
                return false;
            }

            if (!m_isPreviousPositionSet)
            {
                m_previousPosition = opening.AttachedNode.GetAnchor();
                m_isPreviousPositionSet = true;
            }

            SetOpeningPosition(opening, m_position);

            return true;
        }

        public void Undo()
        {
            ControlOpening opening = GetOpening();
            if (opening != null)
            {
                SetOpeningPosition(opening, m_previousPosition);
            }
            else
            {
                Logger.LogError("Control opening is undefined\n");
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        /// <summary>
        /// Scans every wall of the manipulator's outline, skipping walls with no opening list, and
        /// returns the first opening attached to the very same node instance; null if the node or
        /// outline is gone or nothing matches.
        /// </summary>
        private ControlOpening GetOpening()
        {
            Node attachedNode = m_attachedNodeRef != null ? m_attachedNodeRef.Node : null;
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (attachedNode == null || controlOutline == null)
            {
                return null;
            }

            for (int i = 0; i < controlOutline.ControlWalls.Count; i++)
            {
                if (controlOutline.ControlWalls[i].ControlOpenings == null)
                {
                    continue;
                }
                foreach (ControlOpening opening in controlOutline.ControlWalls[i].ControlOpenings)
                {
                    if (opening.AttachedNode == attachedNode)
                    {
                        return opening;
                    }
                }
            }

            return null;
        }

        private void SetOpeningPosition(ControlOpening opening, Vector3 position)
        {
            // The anchor is written before both notifications, so the opening and then the
            // modifier react to the moved node.
            opening.AttachedNode.SetAnchor(position);
            opening.OnNodePositionChanged();
            m_modifier.OnWallOpeningChange(opening);
        }
    }
}
