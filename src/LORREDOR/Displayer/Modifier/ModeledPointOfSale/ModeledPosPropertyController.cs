/*
 * Turns property edits on a modeled point of sale (wall visibility, walls height, colors and mesh
 * visibility) into commands. Each command is issued through the shared command manager and targets
 * the modifier's model item and the outline's manipulator.
 */
using UnityEngine;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Displayer.Commands.ModeledPointOfSale;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ModeledPosPropertyController
    {

        private ModeledPointOfSaleModifier m_modifier;

        /// <summary>
        /// Static, so the first instance fetches the command manager and all later instances reuse
        /// it.
        /// </summary>
        private static CommandManager m_commandManager;

        public ModeledPosPropertyController(ModeledPointOfSaleModifier modifier)
        {
            m_modifier = modifier;

            if (m_commandManager == null)
            {
                m_commandManager = CommandManager.GetInstance();
            }
        }

        /// <summary>
        /// The command identifies the wall by the manipulator's index of the controller at the
        /// edge's start.
        /// </summary>
        public void ToggleWallVisibility(ControlEdge wallControlEdge, bool isVisible)
        {
            m_commandManager.SetCommand<ToggleControlWallVisibilityCommand>(
                m_modifier.Model.Item,
                wallControlEdge.ControlOutline.Manipulator,
                wallControlEdge.ControlOutline.Manipulator.GetControllerIndex(wallControlEdge.Start.ManipulatorController),
                isVisible);
        }

        /// <summary>
        /// The height is passed to the command unparsed, as text.
        /// </summary>
        public void SetWallsHeight(ControlOutline controlOutline, string height)
        {
            m_commandManager.SetCommand<SetModeledPosWallsHeightCommand>(
                m_modifier.Model.Item,
                controlOutline.Manipulator,
                height);
        }

        public void SetColor(ControlOutline controlOutline, ModeledPosColor modeledPosColor, Color color)
        {
            m_commandManager.SetCommand<SetModeledPosColorCommand>(
                m_modifier.Model.Item,
                controlOutline.Manipulator,
                modeledPosColor,
                color);
        }

        public void ToggleMeshVisibility(ControlOutline controlOutline, bool isVisible)
        {
            m_commandManager.SetCommand<ToggleControlOutlineMeshVisibilityCommand>(
                m_modifier.Model.Item,
                controlOutline.Manipulator,
                isVisible);
        }


    }
}
