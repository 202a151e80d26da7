/*
 * Undoable command that changes the walls height of the control outline that a modeled
 * point-of-sale item's modifier keeps for a Manipulator. Do resolves the modifier from the item's
 * model, finds the outline, remembers its current height and writes the new one. Undo restores the
 * remembered value. Heights are held and passed as strings, which is how the outline's WallsHeight
 * property takes them.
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
    public class SetModeledPosWallsHeightCommand : ICommand
    {
        private static string m_name = "SetModeledPosWallsHeight";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        /// <summary>
        /// Height to apply, kept as a string and assigned unchanged.
        /// </summary>
        private string m_height;

        private ModeledPointOfSaleModifier m_modifier;
        /// <summary>
        /// Captured on each Do, so a redo after Undo saves the restored height again.
        /// </summary>
        private string m_previousHeight;

        public SetModeledPosWallsHeightCommand()
        {

        }

        public SetModeledPosWallsHeightCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, String height)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            m_height = height;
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
                // Only the model's first modifier is considered.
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

            m_previousHeight = controlOutline.WallsHeight;
            controlOutline.WallsHeight = m_height;

            return true;
        }

        public void Undo()
        {
            // Uses the modifier cached by Do, so Undo needs a preceding successful Do.
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                controlOutline.WallsHeight = m_previousHeight;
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
