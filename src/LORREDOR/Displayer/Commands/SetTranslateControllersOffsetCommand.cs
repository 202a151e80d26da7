/*
 * Undoable command that moves a run of consecutive manipulator controllers by one offset, wrapping
 * past the end of the controller list back to its start. The first Do records the current
 * positions of the BaseTranslateController entries in the run. Every Do then sets each of them to
 * its recorded position plus the offset, so repeating Do never accumulates offsets. Do and Undo
 * both write all positions first, then notify each controller's listeners in a second pass, and
 * then refresh the bounds of the first selected node.
 */
using LORREDOR.Command;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetTranslateControllersOffsetCommand : ICommand
    {
        private static String m_name = "SetTranslateControllersOffset";

        private Manipulator m_manipulator;
        /// <summary>
        /// First controller of the run. It must lie within the controller list at the time Do runs.
        /// </summary>
        private int m_startControllerIndex;
        /// <summary>
        /// Number of indices in the run. An index past the end wraps by subtracting the controller
        /// count once.
        /// </summary>
        private int m_modifiedControllersCount;
        private Vector3 m_offset;
        /// <summary>
        /// Positions captured on the first Do, one per BaseTranslateController in the run and in
        /// run order. Null until then.
        /// </summary>
        private List<Vector3> m_previousPositions;

        public SetTranslateControllersOffsetCommand()
        {

        }

        public SetTranslateControllersOffsetCommand(Manipulator manipulator, Vector3 offset, int startControllerIndex, int controllersCount)
        {
            m_manipulator = manipulator;
            m_offset = offset;
            m_startControllerIndex = startControllerIndex;
            m_modifiedControllersCount = controllersCount;
            m_previousPositions = null;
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

            List<ManipulatorController> controllers = m_manipulator.Controllers;
            int controllersCount = controllers.Count;
            if (m_startControllerIndex < 0 || m_startControllerIndex >= controllersCount)
            {
                Logger.Log("Invalid start controller index : " + m_startControllerIndex + "  controllers cout : " + controllersCount + "\n");
                return false;
            }

            // Rejects a count negative enough to put the run's end below zero. A non-positive
            // count that passes this check gives an empty run, and the first Do then returns false
            // below.
            if ((m_startControllerIndex + m_modifiedControllersCount) < 0 )
            {
                Logger.Log("Invalid modified controllers count : " + m_modifiedControllersCount + "  controllers cout : " + controllersCount + "\n");
                return false;
            }

            // Positions are captured only once, so every Do, including a redo, applies the offset
            // to the same base positions.
            if (m_previousPositions == null)
            {
                m_previousPositions = new List<Vector3>();

                for (int i = m_startControllerIndex; i < (m_startControllerIndex + m_modifiedControllersCount); ++i)
                {
                    int controllerIndex = i;
                    // Wrap-around example: with 4 controllers, start 3 and count 2, the run visits
                    // index 3 and then index 0.
                    if( controllerIndex >= controllersCount )
                    {
                        controllerIndex -= controllersCount;
                    }

                    // Controllers of other types are skipped and get no recorded position.
                    BaseTranslateController baseTranslateController = controllers[controllerIndex] as BaseTranslateController;
                    if (baseTranslateController != null)
                    {
                        m_previousPositions.Add(baseTranslateController.ControlledTransformPosition);
                    }
                }

                // Nothing in the run can be translated, so the command reports failure.
                if( m_previousPositions.Count == 0 )
                {
                    return false;
                }
            }

            // positionIndex advances only on BaseTranslateController matches, mirroring the
            // capture loop. Each controller therefore gets its own recorded position, as long as
            // the controller types at those indices have not changed.
            int positionIndex = 0;

            for (int i = m_startControllerIndex; i < (m_startControllerIndex + m_modifiedControllersCount); ++i)
            {
                int controllerIndex = i;
                if (controllerIndex >= controllersCount)
                {
                    controllerIndex -= controllersCount;
                }

                BaseTranslateController baseTranslateController = controllers[controllerIndex] as BaseTranslateController;
                if (baseTranslateController != null)
                {
                    // Example: a recorded (1,0,0) with an offset of (0,2,0) becomes (1,2,0) on
                    // every Do.
                    baseTranslateController.ControlledTransformPosition = m_previousPositions[positionIndex++] + m_offset;
                }
            }

            // Listeners are notified only after every position in the run has been written.
            for (int i = m_startControllerIndex; i < (m_startControllerIndex + m_modifiedControllersCount); ++i)
            {
                int controllerIndex = i;
                if (controllerIndex >= controllersCount)
                {
                    controllerIndex -= controllersCount;
                }

                BaseTranslateController baseTranslateController = controllers[controllerIndex] as BaseTranslateController;
                if (baseTranslateController != null)
                {
                    baseTranslateController.NotifyListeners();
                }
            }

            // Only the first selected node's bounds are refreshed.
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if( selectedNodes.Count > 0 )
            {
                selectedNodes[0].UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            // Undo expects a prior successful Do. It uses m_manipulator and m_previousPositions
            // without checking them.
            List<ManipulatorController> controllers = m_manipulator.Controllers;
            int positionIndex = 0;
            int controllersCount = controllers.Count;

            for (int i = m_startControllerIndex; i < (m_startControllerIndex + m_modifiedControllersCount); ++i)
            {
                int controllerIndex = i;
                if (controllerIndex >= controllersCount)
                {
                    controllerIndex -= controllersCount;
                }

                BaseTranslateController baseTranslateController = controllers[controllerIndex] as BaseTranslateController;
                if (baseTranslateController != null)
                {
                    // Restores the captured position without the offset.
                    baseTranslateController.ControlledTransformPosition = m_previousPositions[positionIndex++];
                }
            }

            for (int i = m_startControllerIndex; i < (m_startControllerIndex + m_modifiedControllersCount); ++i)
            {
                int controllerIndex = i;
                if (controllerIndex >= controllersCount)
                {
                    controllerIndex -= controllersCount;
                }

                BaseTranslateController baseTranslateController = controllers[controllerIndex] as BaseTranslateController;
                if (baseTranslateController != null)
                {
                    baseTranslateController.NotifyListeners();
                }
            }

            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                selectedNodes[0].UpdateBoundsFull();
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
