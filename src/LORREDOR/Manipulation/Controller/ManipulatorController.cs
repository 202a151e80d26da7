/*
 * Base for the parts of a manipulator that change state. It holds the owning Manipulator, which
 * Manipulator's AddController and InsertController set, and a list of listeners that are told of
 * each change. Subclasses call NotifyListeners after changing their value; the overload taking a
 * source skips the listener that caused the change, so it is not called back for its own edit.
 * Manipulator calls OnEnable or OnDisable every time its IsEnabled is set.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LORREDOR.Manipulation.Controller
{
    [Serializable]
    public abstract class ManipulatorController
    {
        private Manipulator m_manipulator;
        private List<IManipulatorControllerListener> m_listeners;

        [XmlIgnore]
        public Manipulator Manipulator
        {
            get
            {
                return m_manipulator;
            }

            set
            {
                m_manipulator = value;
            }
        }

        public ManipulatorController()
        {
            m_listeners = new System.Collections.Generic.List<IManipulatorControllerListener>();
        }

        /// <summary>
        /// Null is logged and ignored, and a listener already present is not added twice, so each
        /// gets one call per change.
        /// </summary>
        public void AddListener(IManipulatorControllerListener listener)
        {
            if (listener != null)
            {
                if (!m_listeners.Contains(listener))
                {
                    m_listeners.Add(listener);
                }
            }
            else
            {
                Logger.LogError("Listener is undefined\n");
            }
        }

        public void RemoveListener(IManipulatorControllerListener listener)
        {
            if (listener != null && m_listeners.Contains(listener))
            {
                m_listeners.Remove(listener);
            }
        }

        public void NotifyListeners()
        {
            NotifyListeners(null);
        }

        public void NotifyListeners(IManipulatorControllerListener srcListener)
        {
            if (m_listeners != null && m_listeners.Count > 0)
            {
                for (int i = 0; i < m_listeners.Count; i++)
                {
                    IManipulatorControllerListener listener = m_listeners[i];
                    // Compares by reference, so a null source skips no one.
                    if (!object.ReferenceEquals(srcListener, listener))
                    {
                        listener.OnChange(m_manipulator, this);
                    }
                }
            }
        }

        

        public abstract void OnEnable();
        public abstract void OnDisable();

    }
}
