/*
 * Removes the controller at a given index from a manipulator and inserts it back at that index on
 * undo. The controller object is not known at construction. Do checks the manipulator and the
 * index, fetches the controller at that index and keeps it, so that Undo can call InsertController
 * with the same object and position.
 */
using System;
using LORREDOR.Manipulation.Controller;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveManipulatorControllerCommand : Command.ICommand
    {
        public RemoveManipulatorControllerCommand()
        {
        }

        public RemoveManipulatorControllerCommand(Manipulation.Manipulator manipulator, int controllerIndex)
        {
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            // Filled by Do; Undo reuses whatever Do stored last.
            m_controller = null;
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

            // Valid indices run from 0 to Count-1. With two controllers, index 2 fails, and the
            // log shows both the index and the count.
            if (m_controllerIndex < 0 || m_controllerIndex >= m_manipulator.Controllers.Count)
            {
                Logger.LogError("Invalid controller index : " + m_controllerIndex + "  Controllers count : " + m_manipulator.Controllers.Count + "\n");
                return false;
            }

            // Read again on each Do, so a redo removes whichever controller sits at the index
            // then. After an undo, that is the controller just reinserted.
            m_controller = m_manipulator.Controllers[m_controllerIndex];

            if (m_controller == null)
            {
                Logger.LogError("Manipulator controller at index : " + m_controllerIndex + " is undefined\n");
                return false;
            }

            m_manipulator.RemoveController(m_controller);

            return true;
        }

        public void Undo()
        {
            // Inserting at the original index restores the order of the remaining controllers.
            m_manipulator.InsertController(m_controller, m_controllerIndex);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "RemoveManipulatorController";

        private Manipulation.Manipulator m_manipulator;
        private int m_controllerIndex;
        private ManipulatorController m_controller;
        private UnityEngine.Vector3 m_controllerPosition;
    }
}
