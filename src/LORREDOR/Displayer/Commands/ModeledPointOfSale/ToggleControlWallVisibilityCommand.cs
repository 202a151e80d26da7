/*
 * Undoable command that sets wall visibility on a single edge of the control outline that a
 * modeled point-of-sale item's modifier keeps for a Manipulator. Do resolves the modifier, finds
 * the outline and sets IsWallVisible on the edge at m_controllerIndex. Undo writes the negated
 * flag to the same edge.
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
    public class ToggleControlWallVisibilityCommand : ICommand
    {
        private static String m_name = "ToggleControlWallVisibility";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        /// <summary>
        /// Index into the outline's ControlEdges list, used unchanged by both Do and Undo.
        /// </summary>
        private int m_controllerIndex;
        /// <summary>
        /// Requested wall visibility. Undo applies the opposite value rather than a saved one.
        /// </summary>
        private bool m_isVisible;

        private ModeledPointOfSaleModifier m_modifier;

        public ToggleControlWallVisibilityCommand()
        {

        }

        public ToggleControlWallVisibilityCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, int controllerIndex, bool isVisible)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_isVisible = isVisible;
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
                // The modifier is looked up once, from Modifiers[0], and cached for Undo.
                m_modifier = (m_modeledPosItem.Model as ModifiableItemModel).Modifiers[0] as ModeledPointOfSaleModifier;
                if (m_modifier == null)
                {
                    Logger.LogError("ModeledPointOfSaleModifier is undefined\n");
                    return false;
                }
            }

            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline == null)
            {
                Logger.LogError("Control outline is undefined\n");
                return false;
            }

            // Only the edge at this index changes. Other edges keep their visibility.
            controlOutline.ControlEdges[m_controllerIndex].IsWallVisible = m_isVisible;

            return true;
        }

        public void Undo()
        {
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                controlOutline.ControlEdges[m_controllerIndex].IsWallVisible = !m_isVisible;
            }
            else
            {
                Logger.LogError("Control outline is undefined\n");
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
