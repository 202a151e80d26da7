using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Input
{
    /// <summary>
    /// Listens to the input events of one or several input modes of an input controller.
    /// An event is reported only while one of the listened input modes is the active one.
    /// </summary>
    public class InputEventListener
    {
        private InputController m_inputController;
        /// <summary>
        /// Holds no duplicates and no null or empty names, as AddInputModeToListen filters them.
        /// </summary>
        private List<string> m_inputModeNames = new List<string>();

        public InputEventListener(InputController inputController, string inputModeName)
        {
            m_inputController = inputController;
            AddInputModeToListen(inputModeName);
        }

        public InputController InputController
        {
            get { return m_inputController; }
        }

        public void AddInputModeToListen(string inputModeName)
        {
            // Duplicates are dropped, so a single RemoveInputModeToListen call always stops
            // listening to that mode.
            if (!string.IsNullOrEmpty(inputModeName) && !m_inputModeNames.Contains(inputModeName))
            {
                m_inputModeNames.Add(inputModeName);
            }
        }

        public void RemoveInputModeToListen(string inputModeName)
        {
            // Removing a name that is not listened to does nothing.
            m_inputModeNames.Remove(inputModeName);
        }

        /// <summary>
        /// Every overload returns false when there is no controller, no active mode, or the active
        /// mode is not listened to.
        /// </summary>
        public bool GetInputEvent(string inputEventName)
        {
            InputMode inputMode = GetActiveListenedInputMode();
            return inputMode != null && inputMode.GetInputEvent(inputEventName);
        }

        public bool GetInputEvent(InputEventType inputEventType, MouseButton mouseButton)
        {
            InputMode inputMode = GetActiveListenedInputMode();
            return inputMode != null && inputMode.GetInputEvent(inputEventType, mouseButton);
        }

        public bool GetInputEvent(InputEventType inputEventType, MouseButton mouseButton, bool enableOverUI)
        {
            InputMode inputMode = GetActiveListenedInputMode();
            return inputMode != null && inputMode.GetInputEvent(inputEventType, mouseButton, enableOverUI);
        }

        public bool GetInputEvent(InputEventType inputEventType, KeyCode keyCode)
        {
            InputMode inputMode = GetActiveListenedInputMode();
            return inputMode != null && inputMode.GetInputEvent(inputEventType, keyCode);
        }

        /// <summary>
        /// The active input mode of the controller if it is one of the listened modes, else null.
        /// </summary>
        private InputMode GetActiveListenedInputMode()
        {
            if (m_inputController == null)
            {
                return null;
            }
            string activeInputModeName = m_inputController.GetActiveInputModeName();
            // An empty or null active name is rejected before the lookup, so GetInputMode is only
            // asked for listened names.
            if (string.IsNullOrEmpty(activeInputModeName) || !m_inputModeNames.Contains(activeInputModeName))
            {
                return null;
            }
            return m_inputController.GetInputMode(activeInputModeName);
        }
    }
}
