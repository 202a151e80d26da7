/*
 * Moves a Transform by dragging. BaseTranslateController keeps a position that can arrive from XML
 * before any Transform exists and applies it once one is attached. ConstrainedTranslateController
 * turns cursor rays into motion locked to one axis or one plane. A drag runs Begin, then Update
 * for each new ray, then End: Begin builds the constraint planes and the starting pick point that
 * Update measures against, and End hands the result to a command. Update notifies the controller's
 * listeners after each move, which keeps dependents such as MeasurementController current.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using LORREDOR.Utils;

namespace LORREDOR.Manipulation.Controller
{
    [Serializable]
    public class BaseTranslateController : ManipulatorController
    {
        protected Transform m_controlledTransform;
        /// <summary>
        /// Position held while no Transform is attached; it is world space unless the flag below
        /// marks it as read from the lPosition attribute.
        /// </summary>
        protected Vector3 m_parsedControlledTransformPosition;
        protected bool m_isParsedControlledTransformPositionLocal;

        [XmlIgnore]
        public Transform ControlledTransform
        {
            get
            {
                return m_controlledTransform;
            }
            set
            {
                // Only the first attach (no previous Transform) applies the stored position, and
                // only to a parented Transform. Example: lPosition read as (1,0,0) with no
                // Transform, then a Transform whose parent sits unrotated and unscaled at (5,0,0)
                // is attached: the stored value becomes (6,0,0) and the Transform is placed there.
                if(m_controlledTransform == null && value != null && value.parent != null)
                {
                    if(m_isParsedControlledTransformPositionLocal)
                    {
                        // Converts once and keeps the world result, so later reads of the stored
                        // position are in world space.
                        m_parsedControlledTransformPosition = value.parent.TransformPoint(m_parsedControlledTransformPosition);
                    }
                    value.position = m_parsedControlledTransformPosition;
                }
                m_controlledTransform = value;
            }
        }

        [XmlIgnore]
        public Vector3 ControlledTransformPosition
        {
            // Returns the live Transform position when one is attached, otherwise the stored one.
            get
            {
                if(m_controlledTransform != null)
                {
                    return m_controlledTransform.position;
                }
                return m_parsedControlledTransformPosition;
            }
            set
            {
                if (m_controlledTransform != null)
                {
                    m_controlledTransform.position = value;
                }
                // Stays in step even with a Transform attached, so the stored value follows the
                // last position set.
                m_parsedControlledTransformPosition = value;
            }
        }

        [XmlIgnore]
        public Vector3 ParsedControlledTransformPosition
        {
            get
            {
                return m_parsedControlledTransformPosition;
            }
        }

        [XmlAttribute("wPosition")]
        public string sControlledTransformPosition
        {
            // Returning null keeps XmlSerializer from writing this attribute, so saved data
            // carries only lPosition, and wPosition is used only when reading.
            get
            {
                return null;
            }
            set
            {
                // World position: it is applied at once if a Transform is attached and marked as
                // world, so attaching later does not convert it.
                m_parsedControlledTransformPosition = VectorUtils.ParseVector3(value);
                if (m_controlledTransform != null)
                {
                    m_controlledTransform.position = m_parsedControlledTransformPosition;
                }
                m_isParsedControlledTransformPositionLocal = false;
            }
        }
        
        [XmlAttribute("lPosition")]
        public string sControlledTransformLocalPosition
        {
            get
            {
                // Without a Transform this writes zero rather than the stored position.
                if (m_controlledTransform != null)
                {
                    return VectorUtils.VectorToString(m_controlledTransform.localPosition);
                }
                return VectorUtils.VectorToString(Vector3.zero);
            }
            set
            {
                // With a Transform, the local value is set directly and the stored copy is read
                // back in world space. Without one, the value is kept as local until
                // ControlledTransform converts it through the parent.
                if (m_controlledTransform != null)
                {
                    m_controlledTransform.localPosition = VectorUtils.ParseVector3(value);
                    m_parsedControlledTransformPosition = m_controlledTransform.position;
                    m_isParsedControlledTransformPositionLocal = false;
                }
                else
                {
                    m_parsedControlledTransformPosition = VectorUtils.ParseVector3(value);
                    m_isParsedControlledTransformPositionLocal = true;
                }
            }
        }


        /// <summary>
        /// The Transform must be non-null; its current world position seeds the stored one.
        /// </summary>
        public BaseTranslateController(Transform controlledTransform)
        {
            m_controlledTransform = controlledTransform;
            m_parsedControlledTransformPosition = controlledTransform.position;
            m_isParsedControlledTransformPositionLocal = false;
        }

        public BaseTranslateController()
        {
            m_controlledTransform = null;
            m_parsedControlledTransformPosition = Vector3.zero;
            m_isParsedControlledTransformPositionLocal = false;
        }

        public override void OnEnable()
        {
            
        }

        public override void OnDisable()
        {

        }
    }

    [Serializable]
    public class ConstrainedTranslateController : BaseTranslateController
    {
        public enum Space
        {
            Local,
            World
        }

        /// <summary>
        /// Axes along which a drag may move; None allows no movement.
        /// </summary>
        public enum DegreeOfFreedom
        {
            None,
            X,
            Y,
            Z,
            XY,
            XZ,
            YZ,
        }

        private DegreeOfFreedom m_degreeOfFreedom;
        private Space m_space;
        /// <summary>
        /// Offset in the Transform's local space from its origin to the grab point; the constraint
        /// planes pass through that point.
        /// </summary>
        private Vector3 m_controllerLocalOffset;
        /// <summary>
        /// Planes the pick point must lie on: two for a single axis, one for a plane, none for
        /// None.
        /// </summary>
        private System.Collections.Generic.List<MathUtils.Plane3> m_constraintPlanes;
        /// <summary>
        /// Pick point at Begin; Update moves the Transform by how far the pick has travelled from
        /// here.
        /// </summary>
        private Vector3 m_onEnablePickPosition;
        private Vector3 m_currentPickPosition;
        /// <summary>
        /// Transform position at Begin; End restores it before issuing the command.
        /// </summary>
        private Vector3 m_onBeginControlledPosition;

        [XmlIgnore]
        public DegreeOfFreedom AxisLockMask
        {
            get
            {
                return m_degreeOfFreedom;
            }
            set
            {
                m_degreeOfFreedom = value;
            }
        }

        [XmlIgnore]
        public Space TransformSpace
        {
            get
            {
                return m_space;
            }
            set
            {
                m_space = value;
            }
        }

        [XmlIgnore]
        public Vector3 ControllerLocalOffset
        {
            get
            {
                return m_controllerLocalOffset;
            }
            set
            {
                m_controllerLocalOffset = value;
            }
        }

        /// <summary>
        /// Falls back to the stored position, without the offset, when no Transform is attached.
        /// </summary>
        public Vector3 ControlledTransformPositionWithOffset
        {
            get
            {
                if (m_controlledTransform != null)
                {
                    return m_controlledTransform.TransformPoint(m_controllerLocalOffset);
                }
                return m_parsedControlledTransformPosition;
            }
        }

        [XmlIgnore]
        public Vector3 ControllerPosition
        {
            get
            {
                // Needs an attached Transform; unlike the property above, it has no fallback.
                return m_controlledTransform.TransformPoint(m_controllerLocalOffset);
            }
        }

        public ConstrainedTranslateController(Transform controlledTransform, Space space) : base(controlledTransform)
        {
            m_degreeOfFreedom = DegreeOfFreedom.None;
            m_space = space;
            
            m_constraintPlanes = new System.Collections.Generic.List<MathUtils.Plane3>(3);
        }

        /// <summary>
        /// Starts in local space with no axis free until Begin sets one.
        /// </summary>
        public ConstrainedTranslateController()
        {
            m_degreeOfFreedom = DegreeOfFreedom.None;
            m_space = Space.Local;
            m_constraintPlanes = new System.Collections.Generic.List<MathUtils.Plane3>(3);
        }

        /// <summary>
        /// Requires an attached Transform. For one axis, the two planes take the other two axes as
        /// normals, so they cross on a line through the grab point along the free axis (X uses up
        /// and forward). For two axes, the single plane's normal is the locked axis. Space chooses
        /// the Transform's axes or the world axes.
        /// </summary>
        public void Begin(Ray cursorRay, DegreeOfFreedom degreeOfFreedom)
        {
            m_degreeOfFreedom = degreeOfFreedom;

            m_constraintPlanes.Clear();

            m_onBeginControlledPosition = m_controlledTransform.position;
            Vector3 controllerPosition = ControllerPosition;

            switch (m_degreeOfFreedom)
            {
                case DegreeOfFreedom.X:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.up : Vector3.up, controllerPosition));
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.forward : Vector3.forward, controllerPosition));
                    break;
                case DegreeOfFreedom.Y:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.right : Vector3.right, controllerPosition));
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.forward : Vector3.forward, controllerPosition));
                    break;
                case DegreeOfFreedom.Z:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.right : Vector3.right, controllerPosition));
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.up : Vector3.up, controllerPosition));
                    break;
                case DegreeOfFreedom.XY:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.forward : Vector3.forward, controllerPosition));
                    break;
                case DegreeOfFreedom.XZ:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.up : Vector3.up, controllerPosition));
                    break;
                case DegreeOfFreedom.YZ:
                    m_constraintPlanes.Add(new MathUtils.Plane3(m_space == Space.Local ? m_controlledTransform.right : Vector3.right, controllerPosition));
                    break;
            }

            // With no planes (None) there is no pick, so the start pick equals the start position
            // and Update later does nothing.
            if(UpdatePickPosition(cursorRay))
            {
                m_onEnablePickPosition = m_currentPickPosition;
            }
            else
            {
                m_onEnablePickPosition = m_onBeginControlledPosition;
            }
        }

        /// <summary>
        /// Returns false only when there are no constraint planes; if the ray hits none of them,
        /// the previous pick is kept.
        /// </summary>
        private bool UpdatePickPosition(Ray cursorRay)
        {
            if(m_constraintPlanes.Count > 0)
            {
                // Of the planes the ray hits, the one it meets most head-on wins, because a plane
                // seen nearly edge-on turns small cursor moves into large jumps.
                float maxAbsoluteDot = float.NegativeInfinity;
                for(int i = 0; i < m_constraintPlanes.Count; i++)
                {
                    MathUtils.Plane3 constraintPlane = m_constraintPlanes[i];
                    Vector3 pickPosition;
                    if(MathUtils.GetRay3Plane3Intersection(cursorRay, constraintPlane, out pickPosition))
                    {
                        float absoluteDot = Mathf.Abs(Vector3.Dot(cursorRay.direction, constraintPlane.normal));
                        if(absoluteDot > maxAbsoluteDot)
                        {
                            maxAbsoluteDot = absoluteDot;
                            m_currentPickPosition = pickPosition;
                        }
                    }
                }

                //If more than one DOF are requested, We need to project pickPosition on the axis that intersect the planes
                if(m_constraintPlanes.Count > 1)
                {
                    for(int i = 0; i < m_constraintPlanes.Count; i++)
                    {
                        MathUtils.Plane3 constraintPlane = m_constraintPlanes[i];
                        // Removes the offset along each normal in turn; with perpendicular normals
                        // the result lies on both planes, and so on the free axis line.
                        m_currentPickPosition -= constraintPlane.DistanceTo(m_currentPickPosition) * constraintPlane.normal;
                    }
                }

                return true;
            }

            // Without planes, the pick simply tracks the Transform.
            m_currentPickPosition = m_controlledTransform.position;
            return false;
        }

        public void Update(Ray cursorRay)
        {
            if(UpdatePickPosition(cursorRay))
            {
                // A relative move keeps the grab offset: start (1,0,0), start pick (2,0,0) and
                // current pick (5,0,0) give (4,0,0).
                ControlledTransformPosition = m_onBeginControlledPosition + m_currentPickPosition - m_onEnablePickPosition;
                NotifyListeners();
            }
        }

        public void End()
        {
            // The Transform is put back at its start, and the final position goes to
            // SetTranslateControllerPositionCommand with this controller's Manipulator and 0, so
            // the move reaches the Transform through the command.
            Vector3 currentControlledTransformPosition = m_controlledTransform.position;
            ControlledTransformPosition = m_onBeginControlledPosition;
            CommandManager.GetInstance().SetCommand<Displayer.Commands.SetTranslateControllerPositionCommand>(new object[] { Manipulator, 0, currentControlledTransformPosition });
        }
    }
}
