/*
 * Undoable command that creates a ControlOutlineManipulatorController at a given position and adds
 * it to a Manipulator, either appended to the end or inserted at a chosen index. Do works out the
 * index the controller ends up at and stores it. Undo removes the controller found at that index.
 * A redo runs Do again with the stored index, so it takes the insert path.
 */
using LORREDOR.Command;
using System;
using UnityEngine;
using LORREDOR.Manipulation;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;

namespace LORREDOR.Displayer.Commands.ModeledPoinOfSale
{
    public class AddControlOutlineManipulatorControllerCommand : ICommand
    {
        private static string m_name = "AddControlOutlineManipulatorController";

        private Manipulator m_manipulator;
        /// <summary>
        /// Negative means append. After the first Do it holds the index where the controller
        /// actually landed.
        /// </summary>
        private int m_controllerIndex;
        private Vector3 m_position;

        public AddControlOutlineManipulatorControllerCommand()
        {

        }

        public AddControlOutlineManipulatorControllerCommand(Manipulator manipulator, int controllerIndex, Vector3 position)
        {
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_position = position;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return false;
            }

            ControlOutlineManipulatorController controlOutlineManipulatorController = new ControlOutlineManipulatorController();
            controlOutlineManipulatorController.ControlledTransformPosition = m_position;
            
            // Append case: with 3 controllers the new one lands at index 2, which is stored so
            // that Undo and a later redo address the same slot.
            if( m_controllerIndex < 0 )
            {
                m_manipulator.AddController(controlOutlineManipulatorController);
                m_controllerIndex = m_manipulator.Controllers.Count - 1;
            }
            else
            {
                // A failed insert reports failure and leaves m_controllerIndex unchanged.
                if (!m_manipulator.InsertController(controlOutlineManipulatorController, m_controllerIndex))
                {
                    return false;
                }
            }            

            return true;
        }

        public void Undo()
        {
            // Undo removes nothing unless the slot holds a ControlOutlineManipulatorController, so
            // a controller of another type at that index is left in place.
            if (m_controllerIndex >= 0 && m_controllerIndex < m_manipulator.Controllers.Count)
            {
                ControlOutlineManipulatorController controlOutlineManipulatorController = m_manipulator.Controllers[m_controllerIndex] as ControlOutlineManipulatorController;
                if (controlOutlineManipulatorController != null)
                {
                    m_manipulator.RemoveController(controlOutlineManipulatorController);
                }
            }
            else
            {
                Logger.LogError("Controller index is out of range\n");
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
