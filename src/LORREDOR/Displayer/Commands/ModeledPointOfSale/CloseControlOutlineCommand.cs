/*
 * Sets whether the control outline that the modeled point-of-sale modifier ties to a given
 * manipulator is closed, and restores the prior state on Undo. Do resolves the modifier from the
 * item's model, looks the outline up through it, records its current IsClosed and writes the new
 * value; Undo looks the outline up again and writes the recorded value back.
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
    public class CloseControlOutlineCommand : ICommand
    {
        private static String m_name = "CloseControlOutline";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        private bool m_isClosed;
        /// <summary>
        /// Captured on every successful Do, so a redo after an undo records the same state again.
        /// </summary>
        private bool m_wasClosed;

        private ModeledPointOfSaleModifier m_modifier;

        public CloseControlOutlineCommand()
        {

        }

        public CloseControlOutlineCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, bool isClosed)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            m_isClosed = isClosed;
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

            // Resolved on the first Do from the model's first modifier and kept, so later Do and
            // Undo calls reuse it; Undo needs a prior successful Do for this to be set.
            if (m_modifier == null)
            {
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

            m_wasClosed = controlOutline.IsClosed;
            controlOutline.IsClosed = m_isClosed;

            return true;
        }

        public void Undo()
        {
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                controlOutline.IsClosed = m_wasClosed;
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
