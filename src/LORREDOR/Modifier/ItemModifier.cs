using LORREDOR.Displayer.Items.Model;
using LORREDOR.Manipulation;
using UIControlAttributes;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORREDOR.Modifier
{
    /// <summary>
    /// XML serializable Item modifier
    /// </summary>
    [System.Serializable]
    public abstract class ItemModifier
    {
        /// <summary>
        /// OnEnable and OnDisable run only when the value changes. The initial state is false, so
        /// setting false first does nothing.
        /// </summary>
        [XmlIgnoreAttribute]
        [GUIIgnore]
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set 
            {
                if (value != m_isEnabled)
                {
                    m_isEnabled = value;
                    if (m_isEnabled)
                        OnEnable();
                    else
                        OnDisable();
                }
            }
        }
        [XmlIgnoreAttribute]
        [GUIIgnore]
        public ModifiableItemModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }
        /// <summary>
        /// Serialized as the "gizmo" element. Null until deserialized or until the first
        /// AddManipulator.
        /// </summary>
        [XmlElement("gizmo")]
        [GUIIgnore]
        public ItemModifierGizmo Gizmo
        {
            get { return m_gizmo; }
            set { m_gizmo = value; }
        }

        public ItemModifier()
        {
            m_model = null;
            m_gizmo = null;
            m_isEnabled = false;
        }

        // abstract methods
        protected abstract void OnEnable();
        /// <summary>
        /// Called from the IsEnabled setter on a change of state.
        /// </summary>
        protected abstract void OnDisable();
        /// <summary>
        /// Called after the gizmo has taken the manipulator, so the gizmo already holds it.
        /// </summary>
        protected abstract void OnAddManipulator(BaseManipulator manipulator);
        protected abstract void OnRemoveManipulator(BaseManipulator manipulator);

        // public methods
        public void AddManipulator(BaseManipulator manipulator)
        {
            if (manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return;
            }

            // User manipulators
            if (m_gizmo == null)
            {
                // Created on first use, so a null gizmo means no manipulator has been added.
                m_gizmo = new ItemModifierGizmo();
            }

            m_gizmo.AddManipulator(manipulator);

            OnAddManipulator(manipulator);
        }

        public void RemoveManipulator(BaseManipulator manipulator)
        {
            if (manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return;
            }

            // Without a gizmo, OnRemoveManipulator is not called either.
            if (m_gizmo != null)
            {
                m_gizmo.RemoveManipulator(manipulator);
                OnRemoveManipulator(manipulator);
            }
        }

        /// <summary>
        /// Returns null, never an empty list, when there is no gizmo or no name matches; callers
        /// must check for null.
        /// </summary>
        public List<BaseManipulator> GetManipulatorsByName(string name)
        {
            if (m_gizmo != null && m_gizmo.Manipulators.Count > 0)
            {
                List<BaseManipulator> gizmoManipulators = m_gizmo.Manipulators;

                List<BaseManipulator> res = null; // We want to prevent an unnecessary dynamic allocation, which is why we initialize it to null and only create it if needed, to return it
                for (int i = 0; i < gizmoManipulators.Count; i++)
                {
                    BaseManipulator manipulator = gizmoManipulators[i];
                    if (manipulator.Name == name)
                    {
                        if (res == null)
                            res = new List<BaseManipulator>();
                        res.Add(manipulator);
                    }
                }

                // if the dynamic allocation to create "res" would be useless if no manipulator matching the name were found, then we don't return "res" but instead the value null, which doesn't created dynamically
                return res;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same null rule as GetManipulatorsByName. Ids need not be unique, so several manipulators
        /// may be returned.
        /// </summary>
        public List<BaseManipulator> GetManipulatorsById(int manipulatorId)
        {
            if (m_gizmo != null && m_gizmo.Manipulators.Count > 0)
            {
                List<BaseManipulator> gizmoManipulators = m_gizmo.Manipulators;

                List<BaseManipulator> res = null; // We want to prevent an unnecessary dynamic allocation, which is why we initialize it to null and only create it if needed, to return it
                for (int i = 0; i < gizmoManipulators.Count; i++)
                {
                    BaseManipulator manipulator = gizmoManipulators[i];
                    if (manipulator.Id == manipulatorId)
                    {
                        if (res == null)
                            res = new List<BaseManipulator>();
                        res.Add(manipulator);
                    }
                }

                // if the dynamic allocation to create "res" would be useless if no manipulator matching the id is found, then we don't return "res" but instead the value null, which isn't created by dynamic
                return res;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Use it to do a deep copy of your modifier when cloning an item
        /// </summary>
        public virtual void OnClone()
        {

        }

        // Private members
        protected ModifiableItemModel m_model;
        protected ItemModifierGizmo m_gizmo;
        private bool m_isEnabled;
    }
}
