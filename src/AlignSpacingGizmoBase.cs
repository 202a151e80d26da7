/*
 * Shared machinery for gizmos that draw a box around the selection and react to the pointer
 * hovering its six faces. Activate collects the selection, ComputeNodesBBoxes fills per-node
 * bounds and saved positions and builds a combined box in the frame of the first parented node,
 * and UpdateBBoxMesh rebuilds the face quads from a prefab around that box. Each frame, Update
 * draws the outline, CheckBBoxMeshHover tracks the hovered face and raises OnSideEnter and
 * OnSideExit for subclasses, and a left click on a face deactivates the gizmo, restoring saved
 * positions, before calling SendCommand. m_nodesToProcess, m_nodesToProcessBBoxes and
 * m_nodesToProcessPreviousPosition are parallel lists read by index, so they are filled and
 * cleared together.
 */
using System.Collections.Generic;
using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using System;
using LORREDOR.Input;
using LORREDOR.Utils;

public abstract class AlignSpacingGizmoBase : ManipGizmo
{
    #region Public parameters
    /// <summary>
    /// Its children named front, back, left, right, top and bottom become the faces; UpdateBBoxMesh
    /// uses their HUDQuadRenderer, CustomMeshCollider and MeshFilter without null checks, so each
    /// child needs all three.
    /// </summary>
    public GameObject m_bboxPrefab;

    public Color m_bboxOutlineColor = Color.gray;
    public Color m_bboxSidesColor = new Color(0.7f, 0.7f, 0.7f, 0.15f);
    /// <summary>
    /// Faces are painted with m_bboxSidesColor at rest and switched to m_bboxSidesHoverColor by
    /// CheckBBoxMeshHover while the pointer is over them.
    /// </summary>
    public Color m_bboxSidesHoverColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);
    #endregion

    #region Protected attributes
    protected ManipulationsManager m_manipulationManager;

    /// <summary>
    /// The transform of the first selected node that has a parent; the box axes, the gizmo rotation
    /// and the face normals all follow its right, up and forward.
    /// </summary>
    protected Transform m_referenceNodeTransform;
    /// <summary>
    /// Set to the reference up axis in ComputeNodesBBoxes; AlignGizmo compares the hovered face's
    /// orientation against it.
    /// </summary>
    protected Vector3 m_alignPlaneNormal = Vector3.zero;

    /// <summary>
    /// Instance of m_bboxPrefab parented to the gizmo; it is destroyed and recreated on every mesh
    /// update and on Deactivate.
    /// </summary>
    protected Transform m_bboxObjectTransform;

    /// <summary>
    /// The center is a world position, and the extents are half-sizes measured along the reference
    /// axes.
    /// </summary>
    protected Vector3 m_globalBboxCenter = Vector3.zero;
    protected Vector3 m_globalBboxExtents = Vector3.zero;

    // Hover infos
    protected HUDQuadRenderer m_currentSideQuadRenderer;

    // Selected nodes infos
    protected List<Node> m_nodesToProcess;
    /// <summary>
    /// Bounds per processed node, at the same index as the node.
    /// </summary>
    protected List<Bounds> m_nodesToProcessBBoxes;
    /// <summary>
    /// World positions captured when the lists are built; ResetNodesToAlignPositions writes them
    /// back.
    /// </summary>
    protected List<Vector3> m_nodesToProcessPreviousPosition;
    /// <summary>
    /// True when exactly one node was selected and its descendants were appended to the processed
    /// lists.
    /// </summary>
    protected bool m_selectionHasUniqueRoot;

    protected AlignMode m_alignMode;
    /// <summary>
    /// Name of the hovered face quad, or null when no face is hovered.
    /// </summary>
    protected string m_currentSideName;
    #endregion

    #region Private attributes
    /// <summary>
    /// True between a raised OnSideEnter and its matching OnSideExit, so each enter gets exactly
    /// one exit.
    /// </summary>
    private bool m_enteredSide;
    /// <summary>
    /// Set by UpdateBBoxMesh after it finds the hovered face again by name; the next
    /// CheckBBoxMeshHover call returns without reading pick info, keeping that face.
    /// </summary>
    private bool m_overridedCurrentSideQuadRenderer;
    private InputEventListener m_inputListener;
    /// <summary>
    /// Scratch buffer reused for the eight box corners of each node.
    /// </summary>
    private Vector3[] m_vertices;
    #endregion

    #region Abstract methods
    protected abstract void OnSideEnter();
    protected abstract void OnSideExit();
    protected abstract void OnSelectionChanged(List<Node> nodes);
    protected abstract void SendCommand();
    #endregion

    #region Getters / Setters
    public Vector3 GlobalExtents
    {
        get { return m_globalBboxExtents; }
    }

    public bool IsOverGizmo()
    {
        return m_currentSideQuadRenderer != null;
    }

    public List<Node> GetProcessedNodes()
    {
        // Returns a copy, so callers can keep it after the gizmo clears its own list.
        return new List<Node>(m_nodesToProcess);
    }

    public List<NodeReference> GetProcessedNodeRefs()
    {
        List<NodeReference> rNodeRefs = new List<NodeReference>();
        for(int i = 0; i < m_nodesToProcess.Count; ++i)
        {
            rNodeRefs.Add(m_nodesToProcess[i].Reference);
        }
        return rNodeRefs;
    }

    public List<Vector3> GetProcessedNodesPreviousPositions()
    {
        // Copy whose entries match GetProcessedNodes by index.
        return new List<Vector3>(m_nodesToProcessPreviousPosition);
    }
    #endregion

    /// <summary>
    /// The lists and corner buffer are created before the selection callback is registered, because
    /// that callback can reach Activate, which reads them.
    /// </summary>
    public override void Awake()
    {
        m_manipulationManager = ManipulationsManager.GetInstance();

        m_vertices = new Vector3[8];

        m_nodesToProcess = new List<Node>();
        m_nodesToProcessBBoxes = new List<Bounds>();
        m_nodesToProcessPreviousPosition = new List<Vector3>();

        m_manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);

        m_inputListener = new InputEventListener(InputController.Main, "default");

        base.Awake();
    }

    private void Update()
    {
        // The reference transform is set only by a successful ComputeNodesBBoxes, so no outline is
        // drawn before a first activation.
        if(m_referenceNodeTransform != null)
        {
            LORREDOR.Utils.DrawUtils.DrawBox(m_globalBboxExtents, m_globalBboxCenter, m_referenceNodeTransform.right, m_referenceNodeTransform.up, m_referenceNodeTransform.forward, m_bboxOutlineColor, true);
        }

        CheckBBoxMeshHover();

        // On click send align command
        if(m_inputListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left) && (m_currentSideQuadRenderer != null) && !String.IsNullOrEmpty(m_currentSideName))
        {
            // Deactivate runs first, restoring saved positions and clearing the node lists while
            // leaving m_alignMode and m_currentSideName set, which SendCommand then reads.
            Deactivate();
            SendCommand();
        }
    }

    /// <summary>
    /// Hover state machine: a change of hovered quad recolors the old quad and raises OnSideExit,
    /// then recolors the new quad, stores its name and raises OnSideEnter.
    /// </summary>
    protected void CheckBBoxMeshHover()
    {
        // Check manually for side hover within aligngizmo update to avoid waiting for next raycast update
        if(m_overridedCurrentSideQuadRenderer)
        {
            m_overridedCurrentSideQuadRenderer = false;
            return;
        }

        // A collider without a HUDQuadRenderer gives a null quad, which is handled like leaving
        // the current face.
        PickInfo hoverPickInfo = m_manipulationManager.GetMouseHoverPickInfo();
        if(hoverPickInfo.collider != null)
        {
            HUDQuadRenderer newQuad = hoverPickInfo.collider.GetComponent<HUDQuadRenderer>();
            if(newQuad != m_currentSideQuadRenderer)
            {
                if(m_currentSideQuadRenderer != null)
                {
                    m_currentSideQuadRenderer.Color = m_bboxSidesColor;

                    if(m_enteredSide)
                    {
                        m_enteredSide = false;
                        OnSideExit();
                    }
                }

                m_currentSideQuadRenderer = newQuad;
                // Cleared before the new quad is checked, so the name stays null when the pointer
                // moves onto a collider that is not a face.
                m_currentSideName = null;

                if(m_currentSideQuadRenderer != null)
                {
                    m_currentSideQuadRenderer.Color = m_bboxSidesHoverColor;
                    m_currentSideName = newQuad.name;

                    if(!m_enteredSide)
                    {
                        m_enteredSide = true;
                        OnSideEnter();
                    }
                }
            }
        }
        else
        {
            // Nothing under the pointer: the current face, if any, is released and its exit is
            // raised.
            if(m_currentSideQuadRenderer != null)
            {
                m_currentSideQuadRenderer.Color = m_bboxSidesColor;
                m_currentSideQuadRenderer = null;
                m_currentSideName = null;

                if(m_enteredSide)
                {
                    m_enteredSide = false;
                    OnSideExit();
                }
            }
        }
    }

    /// <summary>
    /// Returns false, leaving the gizmo as it was, when nothing is selected or no selected node has
    /// a parent.
    /// </summary>
    public override bool Activate()
    {
        List<Node> selectedNodes = m_manipulationManager.SelectedNodes;

        if(selectedNodes.Count == 0)
        {
            return false;
        }

        // Nodes from the previous activation leave manipulation mode before the list is rebuilt.
        if(m_nodesToProcess.Count > 0)
        {
            for(int i = 0; i < m_nodesToProcess.Count; ++i)
            {
                Node currNode = m_nodesToProcess[i];
                if(currNode != null)
                {
                    currNode.SetManipulationMode(false, true);
                }
            }

            m_nodesToProcess.Clear();
        }

        if(!ComputeNodesBBoxes(selectedNodes))
        {
            return false;
        }

        UpdateBBoxMesh();
        // Runs after ComputeNodesBBoxes, so SetManipulationMode(true, true) reaches the new node
        // list, including appended descendants.
        IgnoreRayCast(true);

        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        gameObject.layer = LayerDefines.manipGizmo;
        return true;
    }

    /// <summary>
    /// Writes the saved world positions back by index; both lists must have the same length and
    /// order.
    /// </summary>
    public void ResetNodesToAlignPositions()
    {
        for(int i = 0; i < m_nodesToProcess.Count; ++i)
        {
            m_nodesToProcess[i].Transform.position = m_nodesToProcessPreviousPosition[i];
        }
    }

    /// <summary>
    /// Fills the three parallel lists from the selection and builds the combined box. Returns false
    /// when no selected node has a parent.
    /// </summary>
    protected bool ComputeNodesBBoxes(List<Node> selectedNodes)
    {
        Node previousNonNullParentNode = null;
        Transform commonParentTransform = null;

        // Process selected nodes to manage them properly
        m_nodesToProcess.Clear();
        for(int i = 0; i < selectedNodes.Count; ++i)
        {
            Node currNode = selectedNodes[i];
            if(currNode != null)
            {
                // Nodes without a parent are logged and skipped; duplicates are skipped by the
                // Contains check.
                if(currNode.Parent != null)
                {
                    // The first parented node becomes the frame in which all bounds and the
                    // combined box are expressed.
                    if(previousNonNullParentNode == null)
                    {
                        // The common node is used to compute other nodes local bbox
                        previousNonNullParentNode = currNode;
                        commonParentTransform = currNode.Transform;
                    }

                    if(!m_nodesToProcess.Contains(currNode))
                    {
                        m_nodesToProcess.Add(currNode);
                    }
                }
                else
                {
                    Logger.LogError("Node : " + currNode.m_id + " parent is undefined!\n", currNode);
                }
            }
        }

        if(m_nodesToProcess.Count == 0)
        {
            return false;
        }

        Vector3 maxBboxPoint = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        Vector3 minBboxPoint = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        m_nodesToProcessBBoxes.Clear();
        m_nodesToProcessPreviousPosition.Clear();

        // World directions of the reference axes, used to rebuild the corners of each node's box.
        Vector3 localRightAxis = commonParentTransform.right;
        Vector3 localUpAxis = commonParentTransform.up;
        Vector3 localForwardAxis = commonParentTransform.forward;

        for(int i = 0; i < m_nodesToProcess.Count; ++i)
        {
            Transform currNodeTransform = m_nodesToProcess[i].Transform;
            // Bounds of the node's hierarchy relative to the common transform.
            Bounds localNodeBBox = MiscUtils.GetHierarchicalBounds(currNodeTransform, commonParentTransform, true);

            Vector3 localBBoxCenter = localNodeBBox.center;
            Vector3 localBBoxExtents = localNodeBBox.extents;
            m_nodesToProcessBBoxes.Add(localNodeBBox);
            m_nodesToProcessPreviousPosition.Add(currNodeTransform.position);

            // The eight corners are center ± extents along the reference axes and are then taken
            // back into the reference's local space, so the min and max below form a box aligned
            // with the reference.
            m_vertices[0] = localBBoxCenter + localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[1] = localBBoxCenter + localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[2] = localBBoxCenter + localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[3] = localBBoxCenter + localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[4] = localBBoxCenter - localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[5] = localBBoxCenter - localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[6] = localBBoxCenter - localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[7] = localBBoxCenter - localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;

            for(int j = 0; j < 8; ++j)
            {
                // Example: nodes spanning local x from -1 to 1 and from 3 to 5 give a min of -1
                // and a max of 5, so the combined center x is 2 and the extent x is 3.
                Vector3 transformedVertex = commonParentTransform.InverseTransformPoint(m_vertices[j]);
                minBboxPoint = Vector3.Min(minBboxPoint, transformedVertex);
                maxBboxPoint = Vector3.Max(maxBboxPoint, transformedVertex);
            }
        }

        // The center is converted to world space, while the extents stay as half of the local
        // min-max span.
        m_globalBboxCenter = commonParentTransform.TransformPoint(0.5f * (minBboxPoint + maxBboxPoint));
        m_globalBboxExtents = 0.5f * (maxBboxPoint - minBboxPoint);

        m_referenceNodeTransform = commonParentTransform;
        m_alignPlaneNormal = commonParentTransform.up;

        // If only one object is selected, align its bbox contents instead of aligning the object itself
        m_selectionHasUniqueRoot = false;
        // With one node, its entry is replaced by the node's own GetCenter and GetExtents, and its
        // descendants are appended after it, so AlignCenters takes its single-root path.
        if(m_nodesToProcess.Count == 1)
        {
            Node uniqueNode = m_nodesToProcess[0];

            Bounds uniqueNodeBbox = new Bounds();
            uniqueNodeBbox.extents = uniqueNode.GetExtents();
            uniqueNodeBbox.center = uniqueNode.GetCenter();
            m_nodesToProcessBBoxes[0] = uniqueNodeBbox;

            AddChildrenToNodesToProcess(m_nodesToProcess[0]);
            m_selectionHasUniqueRoot = true;
        }

        return true;
    }

    /// <summary>
    /// Depth-first: each child is appended, immediately followed by its own descendants, which
    /// gives the parent-then-child order used by the family compensation in AlignGizmo. Descendants
    /// of a Composite3dItem are not expanded, although the item itself is added.
    /// </summary>
    private void AddChildrenToNodesToProcess(Node node)
    {
        if(node.ChildCount > 0)
        {
            List<Node> children = node.Children;
            for(int i = 0; i < children.Count; ++i)
            {
                Node child = children[i];
                Bounds childBbox = new Bounds();
                childBbox.extents = child.GetExtents();
                childBbox.center = child.GetCenter();
                m_nodesToProcess.Add(child);
                m_nodesToProcessBBoxes.Add(childBbox);
                m_nodesToProcessPreviousPosition.Add(child.Transform.position);

                // Only children with their own children recurse; a Composite3dItem stays a single
                // entry.
                if (child.ChildCount > 0 && !(child is Composite3dItem))
                {
                    AddChildrenToNodesToProcess(child);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the combined box from the current transforms while keeping the node list and
    /// reference. Every bounds entry is overwritten with hierarchical bounds, including the entries
    /// that ComputeNodesBBoxes took from GetExtents and GetCenter.
    /// </summary>
    protected void UpdateBBox()
    {
        if(m_nodesToProcess.Count == 0 || m_referenceNodeTransform == null)
        {
            return;
        }

        Vector3 maxBboxPoint = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        Vector3 minBboxPoint = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        // Update of the bbox, iterating over all the currently selected nodes vertex
        for(int i = 0; i < m_nodesToProcess.Count; ++i)
        {
            Transform currNodeTransform = m_nodesToProcess[i].Transform;
            Bounds localNodeBBox = MiscUtils.GetHierarchicalBounds(currNodeTransform, m_referenceNodeTransform, true);

            Vector3 localRightAxis = m_referenceNodeTransform.right;
            Vector3 localUpAxis = m_referenceNodeTransform.up;
            Vector3 localForwardAxis = m_referenceNodeTransform.forward;

            Vector3 localBBoxCenter = localNodeBBox.center;
            Vector3 localBBoxExtents = localNodeBBox.extents;

            m_nodesToProcessBBoxes[i] = localNodeBBox;

            m_vertices[0] = localBBoxCenter + localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[1] = localBBoxCenter + localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[2] = localBBoxCenter + localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[3] = localBBoxCenter + localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[4] = localBBoxCenter - localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[5] = localBBoxCenter - localBBoxExtents.x * localRightAxis + localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;
            m_vertices[6] = localBBoxCenter - localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis + localBBoxExtents.z * localForwardAxis;
            m_vertices[7] = localBBoxCenter - localBBoxExtents.x * localRightAxis - localBBoxExtents.y * localUpAxis - localBBoxExtents.z * localForwardAxis;

            for(int j = 0; j < 8; ++j)
            {
                Vector3 transformedVertex = m_referenceNodeTransform.InverseTransformPoint(m_vertices[j]);
                minBboxPoint = Vector3.Min(minBboxPoint, transformedVertex);
                maxBboxPoint = Vector3.Max(maxBboxPoint, transformedVertex);
            }
        }

        m_globalBboxCenter = m_referenceNodeTransform.TransformPoint(0.5f * (minBboxPoint + maxBboxPoint));
        m_globalBboxExtents = 0.5f * (maxBboxPoint - minBboxPoint);

        // Rebuilding the face quads replaces their colliders, so hover is re-evaluated right away.
        UpdateBBoxMesh();
        CheckBBoxMeshHover();
    }

    /// <summary>
    /// Linear search of the face children by exact name; returns null when there is no box or no
    /// match.
    /// </summary>
    protected GameObject FindBBoxSide(string sideName)
    {
        if(m_bboxObjectTransform != null)
        {
            for(int i = 0; i < m_bboxObjectTransform.childCount; ++i)
            {
                Transform child = m_bboxObjectTransform.GetChild(i);

                if(child.name.Equals(sideName))
                {
                    return child.gameObject;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a face name to the matching signed world axis of the reference transform. Returns zero
    /// and logs an error when there is no reference or the name is not one of the six faces.
    /// </summary>
    protected Vector3 GetSideNormal(string sideName)
    {
        if(m_referenceNodeTransform == null)
            {
                Debug.LogError("Unable to get side normal as common parent is undefined!\n");
                return Vector3.zero;
            }

        if(m_currentSideName.Equals("front"))
        {
            return m_referenceNodeTransform.forward;
        }
        else if(m_currentSideName.Equals("back"))
        {
            return -m_referenceNodeTransform.forward;
        }
        else if(m_currentSideName.Equals("left"))
        {
            return -m_referenceNodeTransform.right;
        }
        else if(m_currentSideName.Equals("right"))
        {
            return m_referenceNodeTransform.right;
        }
        else if(m_currentSideName.Equals("top"))
        {
            return m_referenceNodeTransform.up;
        }
        else if(m_currentSideName.Equals("bottom"))
        {
            return -m_referenceNodeTransform.up;
        }

        Debug.LogError("Invalid side name : " + sideName + "\n");
        return Vector3.zero;
    }

    /// <summary>
    /// Moves the gizmo to the box center with the reference rotation, then rebuilds the faces from
    /// the prefab. Each face sits at the box extent along its local axis and is sized to the full
    /// extents of the other two axes. Example: extents (1, 2, 3) put the front face at z = 3 with a
    /// size of 2 by 4.
    /// </summary>
    private void UpdateBBoxMesh()
    {
        // Update parent transform
        m_transform.position = m_globalBboxCenter;
        m_transform.rotation = m_referenceNodeTransform.rotation;

        // Delete and recreate bbox sides
        if(m_bboxObjectTransform != null)
        {
            Destroy(m_bboxObjectTransform.gameObject);
            m_bboxObjectTransform = null;
        }

        // Old faces are destroyed and fresh ones instantiated on every call, so any reference to a
        // previous face quad becomes stale.
        m_bboxObjectTransform = Instantiate(m_bboxPrefab).transform;
        m_bboxObjectTransform.parent = m_transform;
        m_bboxObjectTransform.localPosition = Vector3.zero;
        m_bboxObjectTransform.localRotation = Quaternion.identity;

        Transform child;
        CustomMeshCollider childCollider;
        HUDQuadRenderer childRenderer;
        MeshFilter childFilter;
        string childName;

        for(int i = 0; i < m_bboxObjectTransform.childCount; ++i)
        {
            child = m_bboxObjectTransform.GetChild(i);
            childName = child.name;
            childRenderer = child.GetComponent<HUDQuadRenderer>();
            childCollider = child.GetComponent<CustomMeshCollider>();
            childFilter = child.GetComponent<MeshFilter>();

            if(childName.Equals("front"))
            {
                // Each face first has its local rotation reset and is then turned in world space,
                // so the turn does not accumulate across updates.
                child.localPosition = m_globalBboxExtents.z * Vector3.forward;
                child.localRotation = Quaternion.identity;
                child.Rotate(0.0f, 180.0f, 0.0f, Space.World);
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.x, 2.0f * m_globalBboxExtents.y);
            }
            else if(childName.Equals("back"))
            {
                child.localPosition = m_globalBboxExtents.z * Vector3.back;
                child.localRotation = Quaternion.identity;
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.x, 2.0f * m_globalBboxExtents.y);
            }
            else if(childName.Equals("left"))
            {
                child.localPosition = m_globalBboxExtents.x * Vector3.left;
                child.localRotation = Quaternion.identity;
                child.Rotate(0.0f, 90.0f, 0.0f, Space.World);
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.z, 2.0f * m_globalBboxExtents.y);
            }
            else if(childName.Equals("right"))
            {
                child.localPosition = m_globalBboxExtents.x * Vector3.right;
                child.localRotation = Quaternion.identity;
                child.Rotate(0.0f, -90.0f, 0.0f, Space.World);
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.z, 2.0f * m_globalBboxExtents.y);
            }
            else if(childName.Equals("top"))
            {
                child.localPosition = m_globalBboxExtents.y * Vector3.up;
                child.localRotation = Quaternion.identity;
                child.Rotate(90.0f, 0.0f, 0.0f, Space.World);
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.x, 2.0f * m_globalBboxExtents.z);
            }
            else if(childName.Equals("bottom"))
            {
                child.localPosition = -m_globalBboxExtents.y * Vector3.up;
                child.localRotation = Quaternion.identity;
                child.Rotate(-90.0f, 0.0f, 0.0f, Space.World);
                childRenderer.UpdateMeshCentered(2.0f * m_globalBboxExtents.x, 2.0f * m_globalBboxExtents.z);
            }

            childRenderer.Color = m_bboxSidesColor;
            // The collider is refreshed from the resized quad mesh so that picking matches the new
            // face size.
            childCollider.SetMesh(childFilter.sharedMesh, true);
        }

        // The hovered face was destroyed above, so it is looked up again by name and the next
        // hover check is told to keep it.
        if(m_currentSideName != null)
        {
            m_overridedCurrentSideQuadRenderer = true;
            m_currentSideQuadRenderer = FindBBoxSide(m_currentSideName).GetComponent<HUDQuadRenderer>();
        }
    }

    /// <summary>
    /// Positions are always restored first, since the saved positions are cleared below. The lists
    /// and the box are cleared only when the gizmo is active, and the layer is always set to
    /// invisible.
    /// </summary>
    public override void Deactivate()
    {
        ResetNodesToAlignPositions();

        if(gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            IgnoreRayCast(false);
            m_nodesToProcess.Clear();
            m_nodesToProcessPreviousPosition.Clear();
            m_nodesToProcessBBoxes.Clear();

            if(m_bboxObjectTransform != null)
            {
                Destroy(m_bboxObjectTransform.gameObject);
                m_bboxObjectTransform = null;
            }
        }

        gameObject.layer = LayerDefines.invisible;
    }

    /// <summary>
    /// Applies SetManipulationMode(state, true) to each non-null node in the current list, so the
    /// result depends on whether it runs before or after the list is rebuilt.
    /// </summary>
    protected void IgnoreRayCast(bool state)
    {
        if(m_nodesToProcess.Count > 0)
        {
            for(int i = 0; i < m_nodesToProcess.Count; ++i)
            {
                Node currNode = m_nodesToProcess[i];
                if(currNode != null)
                {
                    currNode.SetManipulationMode(state, true);
                }
            }
        }
    }

    /// <summary>
    /// Empties the parallel lists without restoring positions or destroying the box object.
    /// </summary>
    public void ClearData()
    {
        m_nodesToProcess.Clear();
        m_nodesToProcessPreviousPosition.Clear();
        m_nodesToProcessBBoxes.Clear();
    }
}
