/*
 * Links a live ControlWall to its XML form for a translate controller. On save, the
 * SerializableControlWall getter builds a Wall snapshot from the live wall. On load, the setter
 * stores the deserialized Wall, and callers read it back through GetSavedControlWallData. The two
 * fields are not linked: setting the serialized wall does not rebuild the live wall, and the
 * getter never returns the stored snapshot.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Utils;
using UIControlAttributes;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ControlOutlineManipulatorController : BaseTranslateController
    {
        // Serialized control wall
        private ControlOutlineManipulatorController.Wall m_serializedWall;
        private ControlWall m_controlWall;
        [System.Xml.Serialization.XmlIgnore]
        public ControlWall ControlWall { get { return m_controlWall; } set { m_controlWall = value; } }

        // Get serialized control wall
        public Wall GetSavedControlWallData()
        {
            // Returns what the setter last received, which stays null until deserialization
            // supplies a controlWall element.
            return m_serializedWall;
        }

        // Serializable control wall
        [System.Xml.Serialization.XmlRootAttribute("ControlWall")]
        public class Wall
        {
            [System.Xml.Serialization.XmlAttribute]
            public bool isVisible;

            [System.Xml.Serialization.XmlArrayAttribute]
            public List<Opening> openings;

            /// <summary>
            /// XmlSerializer needs this parameterless constructor; a new Wall is hidden and has no
            /// openings list.
            /// </summary>
            public Wall()
            {
                this.isVisible = false;
                this.openings = null;
            }

            [System.Xml.Serialization.XmlRootAttribute("ControlOpening")]
            public class Opening
            {
                [System.Xml.Serialization.XmlAttribute]
                public int attachedNodeId;

                public Opening(int attachedNodeId) { this.attachedNodeId = attachedNodeId;  }

                /// <summary>
                /// An opening built without an argument keeps attachedNodeId at -1 unless the XML
                /// supplies a value.
                /// </summary>
                public Opening() { this.attachedNodeId = -1;  }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("controlWall")]
        public Wall SerializableControlWall
        {
            set { m_serializedWall = value; }

            get
            {
                Wall serializedWall = null;

                // Only a hidden wall or a wall with openings produces a snapshot; a visible wall
                // without openings returns null, so no controlWall element is written for it.
                if (m_controlWall != null && (!m_controlWall.IsVisible || m_controlWall.HasOpenings))
                {
                    serializedWall = new Wall();
                    serializedWall.isVisible = m_controlWall.IsVisible;

                    if (m_controlWall.HasOpenings)
                    {
                        List<ControlOpening> controlOpenings = m_controlWall.ControlOpenings;
                        // The openings list is created only when openings exist, so a hidden wall
                        // without openings is saved with openings left null.
                        serializedWall.openings = new List<Wall.Opening>();
                        for (int i = 0; i < controlOpenings.Count; i++)
                        {
                            ControlOpening controlOpening = controlOpenings[i];
                            // Each opening is saved only as the m_id of its attached node, so
                            // AttachedNode must be set on every ControlOpening when the getter
                            // runs.
                            serializedWall.openings.Add(new Wall.Opening(controlOpening.AttachedNode.m_id));
                        }
                    }
                }

                return serializedWall;
            }
        }

        /// <summary>
        /// Both constructors start with no live wall and no saved wall data.
        /// </summary>
        public ControlOutlineManipulatorController() : base()
        {
            m_controlWall = null;
            m_serializedWall = null;
        }

        public ControlOutlineManipulatorController(Transform controlledTransform) : base(controlledTransform)
        {
            m_controlWall = null;
            m_serializedWall = null;
        }
    }
}
