/*
 * Every manipulator registers itself in one static IdPool when constructed, so Get can map an id
 * back to its object. A constructor takes the requested id when the pool accepts it and otherwise
 * falls back to an id the pool assigns. The Id setter, which XML loading also reaches through the
 * internalId attribute, re-registers the object under a new id in the same way. Unregister drops
 * the pool entry but leaves m_id unchanged.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace LORREDOR.Manipulation
{
    [Serializable]
    [XmlInclude(typeof(LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulator))]
    [XmlInclude(typeof(Manipulator))]
    public class BaseManipulator
    {
        protected int m_id;
        protected string m_name;

        /// <summary>
        /// Shared by all instances and subclasses, so ids are unique across every kind of
        /// manipulator.
        /// </summary>
        private static IdPool<BaseManipulator> m_manipulators = new IdPool<BaseManipulator>();
        public static bool EnableMeasureEditing = true;

        public static BaseManipulator Get(int manipulatorId)
        {
            return m_manipulators.GetObjectById(manipulatorId);
        }

        public static int MaxInternalId
        {
            get
            {
                return m_manipulators.MaxAllocatedId;
            }
            set
            {
                m_manipulators.MaxAllocatedId = value;
            }
        }

        public static int Count
        {
            get
            {
                return m_manipulators.Count;
            }
        }

        [XmlAttribute("internalId")]
        public int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                // Frees the old slot first, so the object is never stored under two ids.
                if (m_id >= 0)
                {
                    m_manipulators.RemoveObject(m_id);
                }
                m_id = value;
                // A negative id, or one already held by another object, gets a fresh pool id
                // instead, so the value read back can differ from the value set.
                if (m_id >= 0 && !m_manipulators.ContainsObject(m_id))
                {
                    if (!m_manipulators.AddObject(m_id, this))
                    {
                        m_id = m_manipulators.AddObject(this);
                    }
                }
                else
                {
                    m_id = m_manipulators.AddObject(this);
                }
            }
        }
        
        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public BaseManipulator(int id, string name)
        {
            m_id = id;
            if (!m_manipulators.AddObject(m_id, this))
            {
                m_id = m_manipulators.AddObject(this);
            }

            m_name = name;
        }

        public BaseManipulator(string name)
        {
            m_id = m_manipulators.AddObject(this);
            m_name = name;
        }

        public BaseManipulator()
        {
            m_id = m_manipulators.AddObject(this);
            m_name = null;
        }

        /// <summary>
        /// After this, Get no longer finds the object, but Id still returns its old value.
        /// </summary>
        public void Unregister()
        {
            m_manipulators.RemoveObject(m_id);
        }
    }
}
