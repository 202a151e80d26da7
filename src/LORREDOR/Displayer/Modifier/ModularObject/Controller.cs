/*
 * Binds one draggable handle to the mesh vertices inside its volume and moves those vertices by
 * the handle's displacement along one axis. The constructor wraps the captured vertex indices and
 * snapshots base bounds and position. It then sets up or reuses a Manipulator with a
 * ConstrainedTranslateController and derives the axis, color, ortho axis and extent. Finally it
 * assigns ControlMode, which builds the handle renderer and calls Refresh. A drag reaches
 * OnChange, and Set does the same in code: UpdateMesh shifts the vertices, Refresh repositions the
 * handle offset, and IControllerListeners are notified.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Collision;
using LORREDOR.Displayer.Layers;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Renderer;
using LORREDOR.Utils;
using UnityEngine;
using Axis = LORREDOR.Utils.Axis;

namespace LORREDOR.Displayer.Modifier.ModularObject
{
    /// <summary>
    /// Subscribes to its own translate controller; ModularItemModifier subscribes to the same
    /// controller separately.
    /// </summary>
    public class Controller : IManipulatorControllerListener
    {
        #region Members

        // Core properties

        private ModularItemModifier m_modifier;

        private Transform m_transform;
        /// <summary>
        /// Taken from the controller's first child, which is expected to be named 'Anchor'; any
        /// other name only logs a warning and the child is still used.
        /// </summary>
        private Transform m_alternateAnchorTransform; // Used for anchor mode only
        private Manipulator m_manipulator;
        /// <summary>
        /// Replaced on every ControlMode assignment.
        /// </summary>
        private SphereTranslateManipulator m_translateManipulatorRenderer;

        private ConstrainedTranslateController.DegreeOfFreedom m_degreeOfFreedom;

        private List<ControlledMesh> m_controlledMeshes;
        /// <summary>
        /// Box around the captured vertices in controller-local space, refilled by
        /// UpdateControlledVerticesBounds.
        /// </summary>
        private AABB m_controlledMeshesVerticesBounds;

        /// <summary>
        /// Unit directions in controller space; Axis and OrthoAxis turn them into world directions
        /// that ignore the transform's scale.
        /// </summary>
        private Vector3 m_axis;
        private Vector3 m_orthoAxis;
        /// <summary>
        /// Set once by InitOrthoAxisExtent.
        /// </summary>
        private float m_orthoExtent;

        // Anchor mode specific properties

        private Vector3 m_alternateAnchorLocalOffset;


        private Color m_color;

        private ControlMode m_controlMode;

        /// <summary>
        /// Position in item space at construction, restored by Reset.
        /// </summary>
        private Vector3 m_baseLocalPositionToItem;

        /// <summary>
        /// Snapshot of all controlled meshes' item-space bounds at construction;
        /// OnNodeBoundsChanged measures how far the near face has moved from it.
        /// </summary>
        private AABB m_nodeBaseBounds;
        /// <summary>
        /// True when the controller started inside the node bounds; such controllers get no offset
        /// updates in MeasurementDrawing mode.
        /// </summary>
        private bool m_isInNodeBounds;

        private List<IControllerListener> m_listeners;

        private ControllerChain m_controllerChain;

        #endregion

        #region Properties

        public ControllerChain ControllerChain
        {
            get { return m_controllerChain; }
            set
            {
                m_controllerChain = value;
            }
        }

        public Transform Transform
        {
            get { return m_transform; }
        }

        public Vector3 WorldPosition
        {
            get
            {
                return (m_manipulator.Controller as ConstrainedTranslateController).ControlledTransformPositionWithOffset;
            }
        }

        public Manipulator Manipulator
        {
            get { return m_manipulator; }
        }

        public Vector3 Axis
        {
            get { return m_transform.TransformDirection(m_axis); }
        }

        public Vector3 OrthoAxis
        {
            get { return m_transform.TransformDirection(m_orthoAxis); }
        }

        public float OrthoExtent
        {
            get { return m_orthoExtent; }
        }

        public Color Color
        {
            get { return m_color; }
        }

        /// <summary>
        /// Write-only; forwards straight to the manipulator.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                m_manipulator.IsEnabled = value;
            }
        }

        public ControlMode ControlMode
        {
            get { return m_controlMode; }
            // Destroys the old renderer object at once and creates a new 'sphereManipulator'
            // object as a sibling of the controller transform with an identity local pose. Anchor
            // mode gets an anchor renderer that also receives this controller; other modes get a
            // sphere renderer at fixed size 32. The manipulator is left disabled, and Refresh
            // re-places the offset for the new mode. m_color and m_degreeOfFreedom must be set
            // first, as the constructor does.
            set
            {
                m_controlMode = value;

                // Rebuild manipulator mesh GameObject
                if (m_translateManipulatorRenderer != null)
                {
                    UnityEngine.Object.DestroyImmediate(m_translateManipulatorRenderer.gameObject);
                }

                // Create a child Transform as the manipulator mesh parent
                Transform manipulatorTransform = new GameObject("sphereManipulator").transform;
                manipulatorTransform.parent = m_transform.parent;
                manipulatorTransform.localPosition = Vector3.zero;
                manipulatorTransform.localRotation = Quaternion.identity;
                manipulatorTransform.localScale = Vector3.one;

                if (m_controlMode == ControlMode.Anchor)
                {
                    // Create Anchor renderer component
                    m_translateManipulatorRenderer = manipulatorTransform.gameObject.AddComponent<ModularItemTranslateAnchorManipulator>();
                    (m_translateManipulatorRenderer as ModularItemTranslateAnchorManipulator).Init(this,
                                                                                                   m_manipulator.Controller as ConstrainedTranslateController,
                                                                                                   m_color,
                                                                                                   m_degreeOfFreedom);
                }
                else
                {
                    // Create Spherical renderer component
                    m_translateManipulatorRenderer = manipulatorTransform.gameObject.AddComponent<SphereTranslateManipulator>();
                    m_translateManipulatorRenderer.Init(m_manipulator.Controller as ConstrainedTranslateController, m_color, m_degreeOfFreedom);
                    m_translateManipulatorRenderer.EnableFixedSize(32);
                }

                // Update TranslateController
                m_manipulator.Renderer = m_translateManipulatorRenderer;

                // Disable manipulator
                m_manipulator.IsEnabled = false;

                Refresh();
            }
        }

        #endregion

        /// <summary>
        /// Order matters: vertex bounds feed the anchor offset, the axis feeds the ortho axis, and
        /// color and degree of freedom must exist before the final ControlMode assignment builds
        /// the renderer. A null vertex dictionary gives a controller that moves no vertices.
        /// </summary>
        public Controller(ModularItemModifier modifier, Transform transform, Manipulator manipulator, Dictionary<MeshInfo, List<int>> controlledMeshesVertexIndices, Axis axis, float radius, ControlMode controlMode)
        {
            // Parse node info
            // -------------------------------
            m_modifier = modifier;

            m_transform = transform;
            if (m_transform.childCount > 0)
            {
                m_alternateAnchorTransform = m_transform.GetChild(0);

                if(!m_alternateAnchorTransform.name.ToLower().Equals("anchor")){
                    Logger.LogWarning("Anchor mode alternate anchor name is not valid : " + m_alternateAnchorTransform.name + ". It should be 'Anchor'.\n", null);
                }
            }

            // Setup controlled meshes
            // -------------------------------
            m_controlledMeshes = new List<ControlledMesh>();
            if (controlledMeshesVertexIndices != null)
            {
                foreach (KeyValuePair<MeshInfo, List<int>> pair in controlledMeshesVertexIndices)
                {
                    m_controlledMeshes.Add(new ControlledMesh(this, pair.Key, pair.Value));
                }
            }

            m_controlledMeshesVerticesBounds = new AABB();

            // Anchor mode specific
            if (m_alternateAnchorTransform != null)
            {
                // The anchor offset is measured from the centre of the captured vertices, so
                // UpdateControllerAnchor keeps the handle at that offset from the centre. Example:
                // vertices centred at (0, 0, 1) and an anchor at (0, 0.5, 1) give (0, 0.5, 0).
                UpdateControlledVerticesBounds();

                // Get alternate anchor offset in controllerTransform space
                m_alternateAnchorLocalOffset = m_transform.InverseTransformPoint(m_alternateAnchorTransform.position) - m_controlledMeshesVerticesBounds.Center;
            }
            else
            {
                m_alternateAnchorLocalOffset = Vector3.zero;
            }

            // Node only mode specific
            m_nodeBaseBounds = new AABB();
            // Taken before ParseControllers moves any controller to its origin, so it describes
            // the meshes as loaded.
            m_nodeBaseBounds.Encapsulate(modifier.RecalculateControlledMeshesBounds());
            m_isInNodeBounds = false;

            // Create TranslateController
            // -------------------------------
            ConstrainedTranslateController controller = null;

            // A reused manipulator keeps its translate controller, retargeted to this transform,
            // and its sphere renderer is held so the ControlMode assignment below destroys it
            // before building a new one.
            if (manipulator != null)
            {
                controller = manipulator.Controller as ConstrainedTranslateController;

                if (controller != null)
                    controller.ControlledTransform = m_transform;
                m_translateManipulatorRenderer = manipulator.Renderer as SphereTranslateManipulator;
            }

            // Without a usable controller, a new local-space one is created for this transform.
            if (controller == null)
                controller = new ConstrainedTranslateController(m_transform, ConstrainedTranslateController.Space.Local);
            controller.AddListener(this);

            // Init axis
            switch (axis)
            {
                case LORREDOR.Utils.Axis.X:
                    m_axis = Vector3.right;
                    m_color = Color.red;
                    m_degreeOfFreedom = ConstrainedTranslateController.DegreeOfFreedom.X;
                    break;
                case LORREDOR.Utils.Axis.Y:
                    m_axis = Vector3.up;
                    m_color = Color.green;
                    m_degreeOfFreedom = ConstrainedTranslateController.DegreeOfFreedom.Y;
                    break;
                case LORREDOR.Utils.Axis.Z:
                    m_axis = Vector3.forward;
                    m_color = Color.blue;
                    m_degreeOfFreedom = ConstrainedTranslateController.DegreeOfFreedom.Z;
                    break;
            }

            // Create manipulator if not already defined
            if (manipulator != null)
            {
                manipulator.Controller = controller;
                manipulator.Renderer = m_translateManipulatorRenderer;
                m_manipulator = manipulator;
            }
            else
            {
                m_manipulator = new Manipulator(m_transform.name, m_translateManipulatorRenderer);
                m_manipulator.AddController(controller);
            }

            // Start with disabled manipulator
            m_manipulator.IsEnabled = false;

            m_baseLocalPositionToItem = m_modifier.Model.Item.Transform.InverseTransformPoint(m_transform.position);

            m_listeners = new List<IControllerListener>();

            // Orthogonal direction
            Vector3 fromParentToController = m_transform.InverseTransformDirection(m_transform.parent.position - m_transform.position);
            fromParentToController.Normalize();
            switch (axis)
            {
                case LORREDOR.Utils.Axis.X:
                    if (Mathf.Abs(fromParentToController.y) > Mathf.Abs(fromParentToController.z))
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.y) * Vector3.up;
                    }
                    else
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.z) * Vector3.forward;
                    }
                    break;
                case LORREDOR.Utils.Axis.Y:
                    if (Mathf.Abs(fromParentToController.x) > Mathf.Abs(fromParentToController.z))
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.x) * Vector3.right;
                    }
                    else
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.z) * Vector3.forward;
                    }
                    break;
                case LORREDOR.Utils.Axis.Z:
                    if (Mathf.Abs(fromParentToController.x) > Mathf.Abs(fromParentToController.y))
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.x) * Vector3.right;
                    }
                    else
                    {
                        m_orthoAxis = Mathf.Sign(fromParentToController.y) * Vector3.up;
                    }
                    break;
            }

            // Node mode only
            InitOrthoAxisExtent(m_nodeBaseBounds);

            ControlMode = controlMode;
        }

        /// <summary>
        /// Inside the bounds, the extent is the world distance to the parent along OrthoAxis.
        /// Outside, it is the item-space distance from the controller to the face at centre minus
        /// extent. For ortho (0, 1, 0), centre y 1, extent 0.5 and controller y -1, this gives 2 -
        /// 0.5 = 1.5.
        /// </summary>
        private void InitOrthoAxisExtent(AABB nodeBounds)
        {
            if (nodeBounds.Contains(m_modifier.Model.Item.Transform.InverseTransformPoint(m_transform.position)))
            {
                m_isInNodeBounds = true;
                Vector3 fromControllerToParent = m_transform.parent.position - m_transform.position;
                m_orthoExtent = Vector3.Dot(fromControllerToParent, OrthoAxis);
            }
            else
            {
                m_isInNodeBounds = false;
                Vector3 ortho = OrthoAxis;
                // Convert into local space of the node
                Vector3 orthoLocal = m_modifier.Model.Item.Transform.InverseTransformDirection(ortho).normalized;
                Vector3 localNodePos = m_modifier.Model.Item.Transform.InverseTransformPoint(m_transform.position);
                Vector3 nodeExtent = nodeBounds.Extents;

                // Get signed distance between bbox corners and node center
                Vector3 nodeCenterDistance = nodeBounds.Center - localNodePos;
                Vector3 proj = Vector3.Dot(nodeCenterDistance, orthoLocal) * orthoLocal;
                proj.x -= orthoLocal.x * nodeExtent.x;
                proj.y -= orthoLocal.y * nodeExtent.y;
                proj.z -= orthoLocal.z * nodeExtent.z;

                m_orthoExtent = Vector3.Dot(proj, orthoLocal);
            }
        }

        /// <summary>
        /// Only MeasurementDrawing and Anchor modes reposition the handle; any other mode leaves
        /// the offset unchanged.
        /// </summary>
        public void Refresh()
        {
            switch (m_controlMode)
            {
                case ControlMode.MeasurementDrawing:
                    OnNodeBoundsChanged();
                    break;
                case ControlMode.Anchor:
                    UpdateControllerAnchor();
                    break;
            }
        }

        /// <summary>
        /// Anchor mode places the handle at the anchor offset plus the current centre of the
        /// captured vertices, in controller space.
        /// </summary>
        private void UpdateControllerAnchor()
        {
            UpdateControlledVerticesBounds();

            (m_manipulator.Controller as ConstrainedTranslateController).ControllerLocalOffset = m_alternateAnchorLocalOffset + m_controlledMeshesVerticesBounds.Center;
        }

        /// <summary>
        /// Reads each mesh's current Vertices, so the box reflects earlier UpdateMesh moves; with
        /// no captured vertices it stays in its reset state.
        /// </summary>
        private void UpdateControlledVerticesBounds()
        {
            m_controlledMeshesVerticesBounds.Reset();

            for (int i = 0; i < m_controlledMeshes.Count; i++)
            {
                ControlledMesh controlledMesh = m_controlledMeshes[i];
                List<int> indices = controlledMesh.ControlledVertexIndices;

                Vector3[] vertices = controlledMesh.MeshInfo.Vertices;
                Transform meshTransform = controlledMesh.MeshInfo.Transform;

                for (int j = 0; j < indices.Count; j++)
                {
                    m_controlledMeshesVerticesBounds.Encapsulate(
                        m_transform.InverseTransformPoint(meshTransform.TransformPoint(vertices[indices[j]])));
                }
            }
        }

        /// <summary>
        /// Keeps a handle outside the meshes at a fixed gap from the face it started next to, using
        /// that face's shift along the ortho axis since construction. Example: ortho (0, 1, 0),
        /// base centre y 1 and extent 0.5 (face at 0.5), current centre y 0.75 and extent 0.75
        /// (face at 0) give -0.25 + (0.5 - 0.75) = -0.5.
        /// </summary>
        private void OnNodeBoundsChanged()
        {
            // Controllers that started inside the bounds are never given an offset here.
            if (!m_isInNodeBounds)
            {
                AABB nodeBounds = m_modifier.RecalculateControlledMeshesBounds();

                // Convert into local space of the node
                Vector3 orthoLocal = m_modifier.Model.Item.Transform.InverseTransformDirection(OrthoAxis).normalized;
                Vector3 nodeExtent = nodeBounds.Extents;
                Vector3 nodeCenter = nodeBounds.Center;
                Vector3 baseNodeExtent = m_nodeBaseBounds.Extents;
                Vector3 baseNodeCenter = m_nodeBaseBounds.Center;

                // Get signed distance between bbox corners and base node center
                Vector3 decompressedOffset = Vector3.Dot(nodeCenter - baseNodeCenter, orthoLocal) * orthoLocal + Vector3.Scale(orthoLocal, baseNodeExtent - nodeExtent);

                (m_manipulator.Controller as ConstrainedTranslateController).ControllerLocalOffset = decompressedOffset;
            }
        }

        /// <summary>
        /// Duplicates are ignored, so a listener is called once per change.
        /// </summary>
        public void AddListener(IControllerListener listener)
        {
            if (!m_listeners.Contains(listener))
            {
                m_listeners.Add(listener);
            }
        }

        public void RemoveListener(IControllerListener listener)
        {
            if (m_listeners.Contains(listener))
            {
                m_listeners.Remove(listener);
            }
        }

        #region Mesh Control

        private void UpdateMesh()
        {
            for (int i = 0; i < m_controlledMeshes.Count; i++)
            {
                m_controlledMeshes[i].Update();
            }
        }

        /// <summary>
        /// Tracks one mesh's captured vertices and the controller position they were last moved to,
        /// in that mesh's local space.
        /// </summary>
        private class ControlledMesh
        {
            private Controller m_controller;
            private MeshInfo m_meshInfo;
            private List<int> m_controlledVertexIndices;
            private Vector3 m_referenceLocalPosition;

            public List<int> ControlledVertexIndices
            {
                get { return m_controlledVertexIndices; }
            }

            public MeshInfo MeshInfo
            {
                get { return m_meshInfo; }
            }

            public ControlledMesh(Controller controller, MeshInfo meshInfo, List<int> controlledIndices)
            {
                m_controller = controller;
                m_meshInfo = meshInfo;
                m_controlledVertexIndices = controlledIndices;

                // Starts from the controller's current position, so the first Update applies only
                // movement made after construction.
                SetReferencePosition(controller.Transform.position);
            }

            public void SetReferencePosition(Vector3 referencePosition)
            {
                m_referenceLocalPosition = m_meshInfo.Transform.InverseTransformPoint(referencePosition);
            }

            /// <summary>
            /// Moves every captured vertex by the controller's displacement since the previous
            /// call. Example: a reference of (0, 0, 0) and a controller now at mesh-local (0, 0.2,
            /// 0) add 0.2 in y to each vertex and make (0, 0.2, 0) the new reference, so an
            /// immediate repeat adds nothing. A vertex captured by two controllers receives both
            /// displacements.
            /// </summary>
            public void Update()
            {
                Vector3[] vertices = m_meshInfo.Vertices;

                Vector3 controllerLocalPosition = m_meshInfo.Transform.InverseTransformPoint(m_controller.Transform.position);
                Vector3 localOffset = controllerLocalPosition - m_referenceLocalPosition;

                for (int i = 0; i < m_controlledVertexIndices.Count; i++)
                {
                    vertices[m_controlledVertexIndices[i]] += localOffset;
                }
                m_referenceLocalPosition = controllerLocalPosition;

                // Colliders are not touched here; ModularItemModifier rebuilds them in
                // RefreshControlledMeshColliders.
                m_meshInfo.Vertices = vertices;
                m_meshInfo.Mesh.RecalculateBounds();
            }
        }
        #endregion

        #region Utils

        /// <summary>
        /// Places the handle, moves vertices and refreshes. It then calls NotifyListeners on the
        /// translate controller, to which ModularItemModifier subscribes in CreateController. Last,
        /// it notifies IControllerListeners other than srcListener, so the caller that requested
        /// the move is not called back.
        /// </summary>
        public void Set(IControllerListener srcListener, Vector3 position)
        {
            ConstrainedTranslateController controller = m_manipulator.Controller as ConstrainedTranslateController;
            controller.ControlledTransformPosition = position;

            UpdateMesh();
            Refresh();

            // Notify only specialized listeners
            controller.NotifyListeners(this);

            NotifyListeners(srcListener);
        }

        /// <summary>
        /// Converts the stored item-space position back to world space, so the reset follows the
        /// item if it has moved since construction.
        /// </summary>
        public void Reset()
        {
            Set(null, m_modifier.Model.Item.Transform.TransformPoint(m_baseLocalPositionToItem));
        }

        #endregion

        #region Manipulator Callbacks

        /// <summary>
        /// Drag path; unlike Set with a source, all IControllerListeners are notified.
        /// </summary>
        public void OnChange(Manipulator manipulator, ManipulatorController controller)
        {
            UpdateMesh();
            Refresh();
            NotifyListeners(null);
        }

        private void NotifyListeners(IControllerListener srcListener)
        {
            // Notify controller listeners
            for (int i = 0; i < m_listeners.Count; i++)
            {
                if (m_listeners[i] != srcListener)
                {
                    m_listeners[i].OnChanged(this);
                }
            }
        }

        #endregion
    }
}
