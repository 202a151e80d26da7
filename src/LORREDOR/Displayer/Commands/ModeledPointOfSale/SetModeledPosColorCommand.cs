/*
 * Undoable command that sets one of four colors (external walls, internal walls, ceiling, floor)
 * on the control outline that a modeled point-of-sale item's modifier keeps for a Manipulator. Do
 * resolves the item's modifier, finds the outline, saves the current color of the chosen surface
 * and writes the new one. Undo writes the saved color back to the same surface. The
 * ModeledPosColor value picks the surface in both methods, so the two switches must list the same
 * cases.
 */
using LORREDOR.Command;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    class SetModeledPosColorCommand : ICommand
    {
        private static string m_name = "SetModeledPosColor";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        /// <summary>
        /// Selects which outline color property is read and written.
        /// </summary>
        private ModeledPosColor m_modeledPosColor;
        private Color m_color;

        /// <summary>
        /// Set on the first successful Do and reused by Undo.
        /// </summary>
        private ModeledPointOfSaleModifier m_modifier;
        /// <summary>
        /// Overwritten on every Do, so a redo after Undo captures the color that Undo restored.
        /// </summary>
        private Color m_previousColor;

        public SetModeledPosColorCommand()
        {

        }

        public SetModeledPosColorCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, ModeledPosColor modeledPosColor, Color color)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            m_modeledPosColor = modeledPosColor;
            m_color = color;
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
                // Only the model's first modifier is checked. Anything else makes Do fail.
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

            // A ModeledPosColor value not listed here changes nothing, yet Do still returns true.
            switch(m_modeledPosColor)
            {
                case ModeledPosColor.ExternalWalls:
                    // Example: the external walls are red and m_color is blue. Red is saved, blue
                    // is applied, and Undo puts red back.
                    m_previousColor = controlOutline.WallsExternalColor;
                    controlOutline.WallsExternalColor = m_color;
                    break;
                case ModeledPosColor.InternalWalls:
                    m_previousColor = controlOutline.WallsInternalColor;
                    controlOutline.WallsInternalColor = m_color;
                    break;
                case ModeledPosColor.Ceiling:
                    m_previousColor = controlOutline.CeilingColor;
                    controlOutline.CeilingColor = m_color;
                    break;
                case ModeledPosColor.Floor:
                    m_previousColor = controlOutline.FloorColor;
                    controlOutline.FloorColor = m_color;
                    break;
            }

            return true;
        }

        public void Undo()
        {
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                // Mirrors the switch in Do, case for case.
                switch (m_modeledPosColor)
                {
                    case ModeledPosColor.ExternalWalls:
                        controlOutline.WallsExternalColor = m_previousColor;
                        break;
                    case ModeledPosColor.InternalWalls:
                        controlOutline.WallsInternalColor = m_previousColor;
                        break;
                    case ModeledPosColor.Ceiling:
                        controlOutline.CeilingColor = m_previousColor;
                        break;
                    case ModeledPosColor.Floor:
                        controlOutline.FloorColor = m_previousColor;
                        break;
                }
                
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
