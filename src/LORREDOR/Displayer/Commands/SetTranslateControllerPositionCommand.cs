/*
 * Moves the transform controlled by a manipulator's translate controller to a given position, and
 * moves it back on undo. Do checks the manipulator and the index, and checks that the controller
 * at that index is a translate controller. It then saves the old position, writes the new one,
 * notifies the controller's listeners and updates the bounds of the first selected node. Undo
 * writes the saved position back through the same steps, and skips them if the controller at that
 * index is no longer a translate controller.
 */
using System;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetTranslateControllerPositionCommand : Command.ICommand
    {
        public SetTranslateControllerPositionCommand()
        {
        }

        public SetTranslateControllerPositionCommand(Manipulation.Manipulator manipulator, int controllerIndex, Vector3 position)
        {
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_position = position;
            // Overwritten by Do with the position the controller has at that time.
            m_previousPosition = Vector3.zero;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined!\n");
                return false;
            }

            // Valid indices run from 0 to Count-1; with two controllers, index 2 fails and the log
            // shows both numbers.
            if (m_controllerIndex < 0 || m_controllerIndex >= m_manipulator.Controllers.Count)
            {
                Logger.LogError("Invalid controller index : " + m_controllerIndex + "  Controllers count : " + m_manipulator.Controllers.Count + "\n");
                return false;
            }

            // The as cast yields null for controllers of any other type, and that case is reported
            // as undefined.
            Manipulation.Controller.BaseTranslateController translateController = m_manipulator.Controllers[m_controllerIndex] as Manipulation.Controller.BaseTranslateController;

            if (translateController == null)
            {
                Logger.LogError("Translate controller is undefined!\n");
                return false;
            }

            m_previousPosition = translateController.ControlledTransformPosition;
            translateController.ControlledTransformPosition = m_position;
            // Listeners are notified after the assignment, so they see the new position.
            translateController.NotifyListeners();

            // Only the first selected node has its bounds refreshed, and only when something is
            // selected.
            var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;

            if (selectedNodes.Count > 0)
            {
                selectedNodes[0].UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            // Undo looks the controller up by index again, so the manipulator's controller order
            // must be the same as when Do ran.
            Manipulation.Controller.BaseTranslateController translateController = m_manipulator.Controllers[m_controllerIndex] as Manipulation.Controller.BaseTranslateController;

            if (translateController != null)
            {
                translateController.ControlledTransformPosition = m_previousPosition;
                translateController.NotifyListeners();

                var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;

                if (selectedNodes.Count > 0)
                {
                    selectedNodes[0].UpdateBoundsFull();
                }
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "SetTranslateControllerPosition";

        private Manipulation.Manipulator m_manipulator;
        private int m_controllerIndex;
        private Vector3 m_position;
        private Vector3 m_previousPosition;
    }
}
