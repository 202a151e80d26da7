/*
 * Turns a modular item's tagged helper objects into draggable controllers that reshape the item's
 * node meshes. It then keeps chains, colliders and bounds in step after each move. Init stores the
 * change callback and mode and runs ParseControllers. That method hides the tag node's renderers,
 * wraps each node object's mesh, and builds one Controller per direct child of each axis node. It
 * then moves each controller to its parsed origin and groups the controllers into one
 * ControllerChain per axis. Afterwards the modifier listens to each controller's translate
 * controller, so OnChange refreshes all controllers and chains, runs the callback and updates item
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Collision;
using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Modifier.ModularObject;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Renderer;
using LORREDOR.Modifier;
using LORREDOR.Utils;
using UIControlAttributes;
using UnityEngine;
using Axis = LORREDOR.Utils.Axis;

namespace LORREDOR.Displayer.Modifier
{
    /// <summary>
    /// Subscribed as a listener on the translate controller of each Controller built in
    /// CreateController, so a drag on any handle ends up in OnChange.
    /// </summary>
    public class ModularItemModifier : ItemModifier, IManipulatorControllerListener
    {
        #region Members

        /// <summary>
        /// One entry per node object, filled in ParseControllers in NodeObjects order;
        /// CreateController tests these meshes' vertices against each controller volume and passes
        /// the matching entries to the Controller.
        /// </summary>
        private List<MeshInfo> m_controlledMeshes;
        /// <summary>
        /// Holds every controller CreateController returned, across all axes, including controllers
        /// that captured no vertices.
        /// </summary>
        private List<Controller> m_controllers;
        /// <summary>
        /// One chain per axis that yielded at least one controller; several tag children with the
        /// same axis suffix are merged into a single chain.
        /// </summary>
        private List<ControllerChain> m_controllerChains;

        /// <summary>
        /// Reset and refilled, in item-local space, on each call to
        /// RecalculateControlledMeshesBounds.
        /// </summary>
        private AABB m_controlledMeshesBounds;
        /// <summary>
        /// Optional; invoked in OnChange after controllers and chains refresh, and skipped when
        /// null.
        /// </summary>
        private Action m_onChangeCallback;

        private ControlMode m_controlMode;

        #endregion

        #region Properties

        [XmlIgnore]
        [GUIIgnore]
        public List<Controller> Controllers
        {
            get { return m_controllers; }
        }

        [GUIIgnore]
        [XmlElement("controlMode")]
        public ControlMode ControlMode
        {
            get { return m_controlMode; }
            // Passing the mode to each Controller rebuilds its handle renderer and disables its
            // manipulator, so changing the mode while enabled leaves handles inactive until
            // OnEnable runs again.
            set
            {
                m_controlMode = value;

                if (m_controllers != null && m_controllers.Count > 0)
                {
                    for (int i = 0; i < m_controllers.Count; i++)
                    {
                        m_controllers[i].ControlMode = m_controlMode;
                    }
                }

                if (m_controllerChains != null && m_controllerChains.Count > 0)
                {
                    for (int i = 0; i < m_controllerChains.Count; i++)
                    {
                        m_controllerChains[i].ControlMode = m_controlMode;
                    }
                }
            }
        }

        #endregion

        #region Constructor

        public ModularItemModifier()
        {
            m_controlledMeshes = new List<MeshInfo>();
            m_controllers = new List<Controller>();
            m_controllerChains = new List<ControllerChain>();
            m_controlledMeshesBounds = new AABB();
            m_onChangeCallback = null;

            m_controlMode = ControlMode.MeasurementDrawing;
        }

        #endregion

        #region Initialization

        public void Init(Action onChangeCallback, ControlMode controlMode)
        {
            m_onChangeCallback = onChangeCallback;
            // Assigned to the field rather than the property because the lists are still empty;
            // ParseControllers then hands this mode to every Controller and ControllerChain it
            // builds.
            m_controlMode = controlMode;
            // Needs m_model.Item with its asset transform and node objects in place; a second call
            // appends another set of meshes and controllers to the existing lists.
            ParseControllers();
        }

        #endregion

        #region Updates

        public void Update()
        {
            Draw();
        }

        /// <summary>
        /// Draws each chain; nothing is drawn until ParseControllers has built chains.
        /// </summary>
        public void Draw()
        {
            if (m_controllerChains.Count > 0)
            {
                for (int i = 0; i < m_controllerChains.Count; i++)
                {
                    m_controllerChains[i].Draw();
                }
            }
        }

        /// <summary>
        /// Builds an item-local box around all controlled meshes by transforming the eight corners
        /// of each mesh's own bounds, because a box aligned in mesh space is generally rotated in
        /// item space. Example: a unit cube turned 45° about Y puts a corner at about x 0.707, so
        /// the result spans ±0.707 in x rather than ±0.5.
        /// </summary>
        public AABB RecalculateControlledMeshesBounds()
        {
            // Reset first so the result can shrink; meshes with a null Mesh are skipped, and if
            // none remain the box stays in its reset state.
            m_controlledMeshesBounds.Reset();

            Transform itemTransform = m_model.Item.Transform;

            for (int i = 0; i < m_controlledMeshes.Count; i++)
            {
                MeshInfo meshInfo = m_controlledMeshes[i];

                if (meshInfo.Mesh != null)
                {
                    Bounds meshBounds = meshInfo.Mesh.bounds;

                    Vector3 center = meshBounds.center;
                    Vector3 ext = meshBounds.extents;

                    Transform meshTransform = meshInfo.Transform;

                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center + ext.x * Vector3.right   + ext.y * Vector3.up   + ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center + ext.x * Vector3.right   + ext.y * Vector3.up   - ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center + ext.x * Vector3.right   - ext.y * Vector3.up   + ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center + ext.x * Vector3.right   - ext.y * Vector3.up   - ext.z * Vector3.forward)));

                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center - ext.x * Vector3.right   + ext.y * Vector3.up   + ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center - ext.x * Vector3.right   + ext.y * Vector3.up   - ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center - ext.x * Vector3.right   - ext.y * Vector3.up   + ext.z * Vector3.forward)));
                    m_controlledMeshesBounds.Encapsulate(itemTransform.InverseTransformPoint(meshTransform.TransformPoint(center - ext.x * Vector3.right   - ext.y * Vector3.up   - ext.z * Vector3.forward)));
                }
            }

            // Returns the shared field; Controller copies it into its own bounds through
            // Encapsulate instead of keeping it.
            return m_controlledMeshesBounds;
        }

        private void RefreshControlledMeshColliders()
        {
            // Refresh mesh colliders if couldn't set them to be updated in UpdateMesh() earlier
            for (int i = 0; i < m_controlledMeshes.Count; i++)
            {
                MeshInfo meshInfo = m_controlledMeshes[i];
                if (meshInfo.MeshCollider != null)
                {
                    // Bounds are recalculated before the collider is given the mesh, so the
                    // collider uses the vertex positions moved by Controller.
                    meshInfo.Mesh.RecalculateBounds();
                    meshInfo.MeshCollider.SetMesh(meshInfo.Mesh, true);
                }
            }
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Locates the tag node, wraps node meshes, then builds and groups controllers. Without an
        /// asset transform or with no children, it logs an error and returns before any mesh is
        /// registered. Without a tag node, the meshes are registered but no controllers are
        /// created.
        /// </summary>
        private void ParseControllers()
        {
            Transform srcAssetTransform = m_model.Item.AssetTransform;
            if (srcAssetTransform == null || srcAssetTransform.childCount == 0)
            {
                Logger.LogError("Unable to find controllers data of ModularItem\n", null);
                return;
            }

            Transform modularPointOfSale = null;
            // Find controllers node
            for (int i = 0; i < srcAssetTransform.childCount; i++)
            {
                Transform assetChild = srcAssetTransform.GetChild(i);
                // Matching is case-insensitive; if several children match, all have their
                // renderers hidden but only the last becomes the tag node.
                if (assetChild.name.ToLower().Equals("tag_modularpointofsale") ||
                    assetChild.name.ToLower().Equals("tag_modularobject"))
                {
                    modularPointOfSale = assetChild;

                    // Hide controllers parent objects renderer
                    MeshRenderer[] renderers = modularPointOfSale.GetComponentsInChildren<MeshRenderer>();
                    if (renderers != null && renderers.Length != 0)
                    {
                        for (int j = 0; j < renderers.Length; j++)
                        {
                            renderers[j].enabled = false;
                        }
                    }
                }
            }


            List<NodeObject> nodeObjects = m_model.Item.NodeObjects;
            // Init controlled meshes info
            for (int i = 0; i < nodeObjects.Count; i++)
            {
                NodeObject nodeObject = nodeObjects[i];
                // Filled before any controller exists because CreateController searches these
                // meshes for vertices inside each controller volume.
                m_controlledMeshes.Add(new MeshInfo(nodeObject.GetComponent<MeshFilter>()));
            }

            // Check if the node contains tag
            if (modularPointOfSale != null)
            {
                // Make sure tag contains controllers children
                if (modularPointOfSale.childCount == 0)
                {
                    // Returning here leaves the meshes registered with no controllers.
                    Logger.LogError("Unable to find controllers data in tag\n", null);
                    return;
                }

                Dictionary<Axis, List<Controller>> orderedControllers = new Dictionary<Axis, List<Controller>>();
                List<Transform> croppedChildren = new List<Transform>();

                // Go through each tag child
                for (int i = 0; i < modularPointOfSale.childCount; i++)
                {
                    Transform tagChild = modularPointOfSale.GetChild(i);
                    // Axis nodes are expected as 'name_axis'; a name that does not split into
                    // exactly two parts, such as 'a_b_x' or 'x', marks the child for removal.
                    string[] controllerName = tagChild.name.Split('_');
                    if (controllerName == null || controllerName.Length != 2)
                    {
                        croppedChildren.Add(tagChild);
                        continue;
                    }

                    // An unrecognised suffix such as 'w' falls back to X.
                    Axis axis = Axis.X;
                    if (controllerName[1].ToLower().Equals("x"))
                    {
                        axis = Axis.X;
                    }
                    else if (controllerName[1].ToLower().Equals("y"))
                    {
                        axis = Axis.Y;
                    }
                    else if (controllerName[1].ToLower().Equals("z"))
                    {
                        axis = Axis.Z;
                    }

                    // Make sure controller child contains "controller" parts
                    if (tagChild.childCount == 0)
                    {
                        Logger.LogWarning("No controllers found for axis : " + axis.ToString() + "\n", null);
                        continue;
                    }

                    // Hide previous renderers objects
                    SphereTranslateManipulator[] manipulatorRenderers = tagChild.GetComponentsInChildren<SphereTranslateManipulator>();
                    if (manipulatorRenderers != null && manipulatorRenderers.Length != 0)
                    {
                        for (int j = 0; j < manipulatorRenderers.Length; j++)
                        {
                            // DestroyImmediate so that handle objects, which Controller creates as
                            // siblings of each controller transform, are gone before the Transform
                            // lookup below and are not taken for controllers.
                            UnityEngine.Object.DestroyImmediate(manipulatorRenderers[j].gameObject);
                        }
                    }

                    Transform[] controllerTransforms = tagChild.GetComponentsInChildren<Transform>();

                    // Iterate among controller axis children
                    if (controllerTransforms != null && controllerTransforms.Length != 0)
                    {
                        for (int j = 0; j < controllerTransforms.Length; j++)
                        {
                            Transform controllerTransform = controllerTransforms[j];

                            // Make sure to get only direct descendants
                            if (controllerTransform.parent != tagChild)
                                continue;

                            // A null result, from a child without a MeshFilter, is neither grouped
                            // nor added to m_controllers.
                            Controller controller = CreateController(controllerTransform, axis);
                            if (controller != null)
                            {
                                if (!orderedControllers.ContainsKey(axis))
                                    orderedControllers.Add(axis, new List<Controller>());

                                orderedControllers[axis].Add(controller);
                            }
                        }
                    }
                } // End tag parts iteration

                // Marked children go through deferred Destroy, so they still exist until the end
                // of the frame.
                for (int i = 0; i < croppedChildren.Count; i++)
                {
                    UnityEngine.Object.Destroy(croppedChildren[i].gameObject);
                }
                croppedChildren.Clear();
                croppedChildren = null;

                // Init controllers origin position
                for (int i = 0; i < m_controllers.Count; i++)
                {
                    Controller controller = m_controllers[i];
                    Vector3 localOriginPosition = (controller.Manipulator.Controller as ConstrainedTranslateController).ParsedControlledTransformPosition;

                    // A null source means every IControllerListener of that controller is
                    // notified.
                    controller.Set(null, localOriginPosition);
                }

                // Refresh controlled meshes colliders
                RefreshControlledMeshColliders();

                // Create controller chains
                if (orderedControllers.Count > 0)
                {
                    // Chains are created after the origin moves and colliders refresh, one per
                    // axis list in creation order, and each receives the tag node.
                    foreach (KeyValuePair<Axis, List<Controller>> pair in orderedControllers)
                    {
                        List<Controller> controllers = pair.Value;
                        if (controllers != null && controllers.Count > 0)
                        {
                            ControllerChain controllerChain = new ControllerChain(controllers, modularPointOfSale, m_controlMode);
                            m_controllerChains.Add(controllerChain);
                        }
                    }
                }

                // Item bounds and the main pickable are refreshed last so they reflect meshes
                // already moved to their origins.
                m_model.Item.UpdateBoundsFull();
                Pickable mainPickable = m_model.Item.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                if (mainPickable != null)
                {
                    mainPickable.RefreshBounds();
                }
            }
        }

        /// <summary>
        /// Returns null when the transform has no MeshFilter. The controller mesh's local bounds
        /// act as a selection volume: a vertex of any controlled mesh is captured when, moved into
        /// controller space, it lies inside. Example: bounds centred at the origin with extents 0.5
        /// capture a vertex at controller-local (0.3, 0, 0) but not one at (0.6, 0, 0).
        /// </summary>
        private Controller CreateController(Transform controllerTransform, Axis axis)
        {
            // Sort controlled meshes vertices
            MeshFilter meshFilter = controllerTransform.GetComponent<MeshFilter>();

            if (meshFilter == null)
            {
                Logger.LogError("Unable to find mesh filter on controller!\n", controllerTransform);
                return null;
            }

            Bounds bounds = meshFilter.sharedMesh.bounds;

            // Ensure to disable the controller's own renderer to avoid unwanted draw calls
            Renderer ownRenderer = controllerTransform.GetComponent<Renderer>();
            if (ownRenderer != null)
            {
                ownRenderer.enabled = false;
            }

            // Find controlled meshes via bounds
            Dictionary<MeshInfo, List<int>> controlledMeshesVertices = new Dictionary<MeshInfo, List<int>>();

            for (int i = 0; i < m_controlledMeshes.Count; i++)
            {
                MeshInfo meshInfo = m_controlledMeshes[i];
                Vector3[] vertices = meshInfo.Vertices;

                Transform meshTransform = meshInfo.Transform;

                List<int> containedVerticesIndexList = new List<int>();
                for (int j = 0; j < vertices.Length; j++)
                {
                    Vector3 meshVertex = controllerTransform.InverseTransformPoint(meshTransform.TransformPoint(vertices[j]));
                    if (bounds.Contains(meshVertex))
                    {
                        containedVerticesIndexList.Add(j);
                    }
                }

                // Meshes with no captured vertex are left out, so the Controller touches only
                // meshes it reshapes.
                if (containedVerticesIndexList.Count > 0)
                {
                    controlledMeshesVertices.Add(meshInfo, containedVerticesIndexList);
                }
            }

            Controller controller = null;

            List<BaseManipulator> manipulators = GetManipulatorsByName(controllerTransform.name);
            bool isManipulatorAlreadyAdded = false;
            // An existing manipulator with this transform's name is reused only when exactly one
            // exists, and it is already registered, so AddManipulator is skipped; any other result
            // builds a new manipulator that is registered below.
            if (manipulators != null && manipulators.Count == 1)
            {
                isManipulatorAlreadyAdded = true;
                controller = new Controller(this, controllerTransform, manipulators[0] as Manipulator, controlledMeshesVertices, axis, 0.2f, m_controlMode);
            }
            else
            {
                if (manipulators != null)
                {
                    Logger.LogError("Found several manipulators with name : " + controllerTransform.name + ". Unable to assign it to this transform\n", null);
                }
                controller = new Controller(this, controllerTransform, null, controlledMeshesVertices, axis, 0.2f, m_controlMode);
            }

            if (!isManipulatorAlreadyAdded)
            {
                AddManipulator(controller.Manipulator);
            }
            // Refresh places the handle offset for the current mode before the modifier
            // subscribes; the subscription routes every later move to OnChange.
            controller.Refresh();
            controller.Manipulator.Controller.AddListener(this);
            m_controllers.Add(controller);

            return controller;
        }
        #endregion

        /// <summary>
        /// Moves each controller back to its construction-time position relative to the item, which
        /// moves vertices and notifies listeners, then resets the chains.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_controllers.Count; i++)
            {
                m_controllers[i].Reset();
            }

            for (int i = 0; i < m_controllerChains.Count; i++)
            {
                m_controllerChains[i].Reset();
            }
        }

        #region Callbacks

        /// <summary>
        /// Measures are switched on only in MeasurementDrawing mode, while OnDisable switches them
        /// off in every mode.
        /// </summary>
        protected override void OnEnable()
        {
            // Make sure controllers can be manipulated
            for (int i = 0; i < m_controllers.Count; i++)
            {
                m_controllers[i].IsEnabled = true;
            }

            if (m_controlMode == ControlMode.MeasurementDrawing)
            {
                for (int i = 0; i < m_controllerChains.Count; i++)
                {
                    m_controllerChains[i].ToggleMeasures = true;
                }
            }
        }

        protected override void OnDisable()
        {
            // Make sure controllers can no longer be manipulated
            for (int i = 0; i < m_controllers.Count; i++)
            {
                m_controllers[i].IsEnabled = false;
            }

            for (int i = 0; i < m_controllerChains.Count; i++)
            {
                m_controllerChains[i].ToggleMeasures = false;
            }

            // Moves change vertices without touching colliders, so colliders are rebuilt once when
            // editing ends.
            RefreshControlledMeshColliders();
        }

        /// <summary>
        /// Called by any controller's translate controller after a move. All controllers are
        /// refreshed, not only the moved one, because in MeasurementDrawing mode each handle's
        /// offset derives from the bounds of all controlled meshes, which the move may have
        /// changed.
        /// </summary>
        public void OnChange(Manipulator manipulator, ManipulatorController manipulatorController)
        {
            for (int i = 0; i < m_controllers.Count; i++)
            {
                m_controllers[i].Refresh();
            }

            for (int i = 0; i < m_controllerChains.Count; i++)
            {
                m_controllerChains[i].UpdateRenderers();
            }

            // Update item bounds
            if (m_onChangeCallback != null)
            {
                m_onChangeCallback();
            }

            Pickable mainPickable = m_model.Item.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (mainPickable != null)
            {
                mainPickable.RefreshBounds();
            }
            m_model.Item.UpdateBoundsFull();
        }

        protected override void OnAddManipulator(BaseManipulator manipulator)
        {
        }

        protected override void OnRemoveManipulator(BaseManipulator manipulator)
        {
        }

        #endregion
    }
}
