/*
 * Groups an ordered list of controllers, an optional renderer and listeners, and keeps the
 * listeners informed of every structural change to the controller list. Adding or inserting a
 * controller sets its Manipulator back-reference. Each mutator has an overload taking a source
 * listener that is skipped when notifying, so the listener that triggered an edit is not echoed.
 * Setting IsEnabled fans out to each controller's and the renderer's OnEnable or OnDisable. Every
 * constructor starts with empty lists and disabled, and the base constructor registers the object
 * in the manipulator id pool.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using UnityEngine;

namespace LORREDOR.Manipulation
{
    [Serializable]
    [XmlInclude(typeof(LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulator))]
    public class Manipulator : BaseManipulator
    {
        private List<Controller.ManipulatorController> m_controllers;
        private Renderer.IManipulatorRenderer m_renderer;
        private List<Listener.IManipulatorListener> m_listeners;
        private bool m_isEnabled;

        [XmlIgnore]
        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                // The calls go out on every set, even when the value is unchanged, so setting true
                // again re-runs each OnEnable.
                m_isEnabled = value;
                if(m_isEnabled)
                {
                    for (int i = 0; i < m_controllers.Count; i++)
                    {
                        m_controllers[i].OnEnable();
                    }

                    if(m_renderer != null)
                    {
                        m_renderer.OnEnable();
                    }
                }
                else
                {
                    for (int i = 0; i < m_controllers.Count; i++)
                    {
                        m_controllers[i].OnDisable();
                    }

                    if (m_renderer != null)
                    {
                        m_renderer.OnDisable();
                    }
                }
            }
        }

        [XmlIgnore]
        public Controller.ManipulatorController Controller
        {
            get
            {
                // Single-controller view: returns the first controller, or null when there is
                // none.
                if(m_controllers.Count > 0)
                {
                    return m_controllers[0];
                }
                return null;
            }
            set
            {
                // The setter replaces everything: listeners see a clear (if the list held any
                // controllers) and then an add; null only clears.
                ClearControllers();
                if (value != null)
                {
                    AddController(value);
                }
            }
        }

        [XmlIgnore]
        public Renderer.IManipulatorRenderer Renderer
        {
            get
            {
                return m_renderer;
            }
            set
            {
                m_renderer = value;
            }
        }

        /// <summary>
        /// XmlSerializer fills this get-only list in place on load, adding controllers directly
        /// rather than through AddController, so that path sets no Manipulator back-reference and
        /// calls no listener. Items may be written as any of the three listed types.
        /// </summary>
        [XmlArrayItem(typeof(Controller.BaseTranslateController))]
        [XmlArrayItem(typeof(Controller.ConstrainedTranslateController))]
        [XmlArrayItem(typeof(LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulatorController))]
        [XmlArray("controllers")]
        public List<Controller.ManipulatorController> Controllers
        {
            get
            {
                return m_controllers;
            }
        }

        /// <summary>
        /// Matches by reference rather than Equals; returns -1 when the controller is absent.
        /// </summary>
        public int GetControllerIndex(Controller.ManipulatorController controller)
        {
            for (int i = 0; i < m_controllers.Count; i++)
            {
                if(ReferenceEquals(m_controllers[i], controller))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool InsertController(Controller.ManipulatorController controller, int index)
        {
            return InsertController(controller, index, null);
        }

        public bool InsertController(Controller.ManipulatorController controller, int index, Listener.IManipulatorListener srcListener)
        {
            // The index may equal Count, which appends; outside 0..Count it logs, returns false
            // and changes nothing.
            if(index >= 0 && index <= m_controllers.Count)
            {
                m_controllers.Insert(index, controller);
                // The back-reference is set after insertion and before the listeners run, so they
                // can read controller.Manipulator.
                controller.Manipulator = this;

                if (m_listeners.Count > 0)
                {
                    for (int i = 0; i < m_listeners.Count; i++)
                    {
                        Listener.IManipulatorListener listener = m_listeners[i];
                        if (!ReferenceEquals(listener, srcListener))
                        {
                            listener.OnInsertManipulatorController(this, controller);
                        }
                    }
                }
                return true;
            }

            Logger.LogError("Invalid index : " + index + "  max : " + (m_controllers.Count - 1) + "\n");
            return false;
        }

        public void AddController(Controller.ManipulatorController controller)
        {
            AddController(controller, null);
        }

        public void AddController(Controller.ManipulatorController controller, Listener.IManipulatorListener srcListener)
        {
            // No duplicate check: adding the same controller twice stores it twice.
            m_controllers.Add(controller);
            controller.Manipulator = this;

            if(m_listeners.Count > 0)
            {
                for(int i = 0; i < m_listeners.Count; i++)
                {
                    Listener.IManipulatorListener listener = m_listeners[i];
                    if (!ReferenceEquals(listener, srcListener))
                    {
                        listener.OnAddManipulatorController(this, controller);
                    }
                }
            }
        }

        public void RemoveController(Controller.ManipulatorController controller)
        {
            RemoveController(controller, null);
        }

        public void RemoveController(Controller.ManipulatorController controller, Listener.IManipulatorListener srcListener)
        {
            // Listeners are told the index before the controller is removed, so during the call it
            // is still at that index in Controllers.
            if (m_controllers.Count > 0)
            {
                int index = GetControllerIndex(controller);
                if (index >= 0)
                {
                    Logger.Log("Remove controller at : " + index + "\n");
                    if (m_listeners.Count > 0)
                    {
                        for (int i = 0; i < m_listeners.Count; i++)
                        {
                            Listener.IManipulatorListener listener = m_listeners[i];
                            if (!ReferenceEquals(listener, srcListener))
                            {
                                listener.OnRemoveManipulatorController(this, index);
                            }
                        }
                    }
                    m_controllers.RemoveAt(index);
                }
                else
                {
                    Logger.LogError("Unable to find controller to remove\n");
                }
            }
        }

        public void ClearControllers()
        {
            ClearControllers(null);
        }

        public void ClearControllers(Listener.IManipulatorListener srcListener)
        {
            if(m_controllers.Count > 0)
            {
                // The list is cleared first, so listeners see it already empty; an empty list
                // triggers no notification.
                m_controllers.Clear();

                if (m_listeners.Count > 0)
                {
                    for (int i = 0; i < m_listeners.Count; i++)
                    {
                        Listener.IManipulatorListener listener = m_listeners[i];
                        if (!ReferenceEquals(listener, srcListener))
                        {
                            listener.OnClearManipulatorControllers(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null is logged and ignored, and a listener already present is not added twice.
        /// </summary>
        public void AddListener(Listener.IManipulatorListener listener)
        {
            if(listener != null)
            {
                if(!m_listeners.Contains(listener))
                {
                    m_listeners.Add(listener);
                }
            }
            else
            {
                Logger.LogError("Listener is undefined\n");
            }
        }

        public void RemoveListener(Listener.IManipulatorListener listener)
        {
            if(listener != null && m_listeners.Contains(listener))
            {
                m_listeners.Remove(listener);
            }
        }

        public Manipulator(int id, string name, Renderer.IManipulatorRenderer renderer) : base (id, name)
        {
            m_controllers = new List<Controller.ManipulatorController>();
            m_renderer = renderer;
            m_listeners = new List<Listener.IManipulatorListener>();
            // Calls OnDisable on the renderer when one was given; the controller list is still
            // empty at this point.
            IsEnabled = false;
        }

        public Manipulator(string name, Renderer.IManipulatorRenderer renderer) : base(name)
        {
            m_controllers = new List<Controller.ManipulatorController>();
            m_renderer = renderer;
            m_listeners = new List<Listener.IManipulatorListener>();
            IsEnabled = false;
        }

        public Manipulator(int id, string name) : base(id, name)
        {
            m_controllers = new List<Controller.ManipulatorController>();
            m_renderer = null;
            m_listeners = new List<Listener.IManipulatorListener>();
            IsEnabled = false;
        }

        public Manipulator(string name) : base(name)
        {
            m_controllers = new List<Controller.ManipulatorController>();
            m_renderer = null;
            m_listeners = new List<Listener.IManipulatorListener>();
            IsEnabled = false;
        }

        public Manipulator()
        {
            m_controllers = new List<Controller.ManipulatorController>();
            m_renderer = null;
            m_listeners = new List<Listener.IManipulatorListener>();
            IsEnabled = false;
        }
    }
}
