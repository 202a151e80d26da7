/*
 * Holds a modifier gizmo's manipulators for XML storage, writing each under the element name of
 * its runtime type: Manipulator, BaseManipulator or ControlOutlineManipulator. The list property
 * has no setter, so XmlSerializer fills the existing list in place when loading.
 */
using System;
using System.Collections.Generic;

namespace LORREDOR.Modifier
{
    [Serializable]
    public class ItemModifierGizmo
    {
        private List<Manipulation.BaseManipulator> m_manipulators;

        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(LORREDOR.Manipulation.Manipulator))]
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(LORREDOR.Manipulation.BaseManipulator))]
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulator))]
        [System.Xml.Serialization.XmlArray("manipulators")]
        public List<Manipulation.BaseManipulator> Manipulators
        {
            get
            {
                return m_manipulators;
            }
        }
        
        /// <summary>
        /// No duplicate or null check, so the same manipulator can appear more than once.
        /// </summary>
        public void AddManipulator(Manipulation.BaseManipulator manipulator)
        {
            m_manipulators.Add(manipulator);
        }

        /// <summary>
        /// Removes only the first matching entry; a manipulator not in the list is ignored.
        /// </summary>
        public void RemoveManipulator(Manipulation.BaseManipulator manipulator)
        {
            if (m_manipulators.Count > 0 && m_manipulators.Contains(manipulator))
            {
                m_manipulators.Remove(manipulator);
            }
        }

        public void ClearManipulators()
        {
            if (m_manipulators.Count > 0)
            {
                m_manipulators.Clear();
            }
        }

        public ItemModifierGizmo()
        {
            m_manipulators = new List<Manipulation.BaseManipulator>();
        }
    }
}
