/*
 * Maintains a scene graph of Node components layered over Unity transforms. Each node tracks its
 * parent, all of its children, the subset of children that have something visible, the NodeObject
 * components found under its asset root, and a box enclosing its visible content. Visibility moves
 * upward through an integer counter: toggling IsVisible adds or subtracts one along the parent
 * chain, and a child enters or leaves its parent's visible list when its counter crosses zero.
 * Bounds changes move upward the same way, with UpdateBounds recomputing a node's box and then
 * refreshing or growing its ancestors' boxes. Awake must run before any other member because it
 * creates the lists and box that the rest of the class uses, and Init then registers the node with
 * the scene manager.
 */
using LORREDOR.Utils;
using LORREDOR.Collision;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Node")]
public partial class Node : MonoBehaviour, LORREDOR.Displayer.Items.IBoundedObject
{
    /// <summary>
    /// Negative ids mark nodes that have not been saved yet. Init registers them through
    /// RegisterNewNode instead of RegisterNode, and the bounds propagation, the root search and
    /// VisibilityChange all stop at or skip nodes with a negative id.
    /// </summary>
    public int m_id = -1;

    /// <summary>
    /// Says only whether this node itself is shown; m_visibilityCounter tracks the whole subtree.
    /// </summary>
    private bool m_isVisible = true;

    /// <summary>
    /// Root object (animation based) of the node
    /// </summary>
    public Transform m_assetTransform = null;
    // component part
    protected Transform m_transform;
    private Node m_parent;
    /// <summary>
    /// Every child, hidden or not; it is the list that the hierarchy searches and recursive
    /// destruction walk.
    /// </summary>
    private List<Node> m_allChildren;
    /// <summary>
    /// The subset of m_allChildren whose visibility counter is above zero, kept in step by
    /// UpdateVisibilityCounter; only these children feed the hierarchy box and the Children list.
    /// </summary>
    private List<Node> m_visibleChildren;

    /// <summary>
    /// Rebuilt from the NodeObject components under the asset root whenever AssetTransform is set,
    /// or extended through AddNodeObject.
    /// </summary>
    private List<NodeObject> m_nodeObjects;

    /// <summary>
    /// Encloses the enabled custom colliders under the asset root and the boxes of the visible
    /// children; CalculateHierarchyAABB resets and rebuilds it.
    /// </summary>
    private AABB m_hierarchyAABB;

    private bool m_isDeleted = false;

    /// <summary>
    /// True if the node is part of a group
    /// </summary>
    private bool m_isInGroup = false;
    /// <summary>
    /// Group nodes
    /// </summary>
    private List<NodeReference> m_groupNodesRefs = null;

    /// <summary>
    /// Set before the component is destroyed so that FindParentNode skips this node while Unity has
    /// not yet removed it.
    /// </summary>
    private bool m_isAboutToBeDestroyed = false;

    private bool m_isScalable = true;

    /// <summary>
    /// The effective ray-cast state, which manipulation mode can force to true whatever the
    /// visibility is.
    /// </summary>
    private bool m_ignoreRayCast = false;

    private Action m_onSetAssetScaleCallback = null;
    private Action m_onUpdateBoundsCallback = null;
    private NodeReference m_nodeReference = null;
    /// <summary>
    /// Incremented if node is visible, decremented otherwise. If child is visible, continues up the chain through it's parents.
    /// </summary>
    private int m_visibilityCounter = 0;
    /// <summary>
    /// Stays false until the first IsVisible assignment. Until then the setter runs even when the
    /// value is unchanged, and a first assignment of false does not decrement the counter because
    /// the node was never counted.
    /// </summary>
    private bool m_visibilityCounterInitialized = false;
    /// <summary>
    /// Set by RefreshVisibility so that the next IsVisible assignment re-renders without touching
    /// the counter.
    /// </summary>
    private bool m_ignoreNextVisibilityCounterUpdate = false;
    public event Action VisibilityChange;
    public int VisibilityCounter { get { return m_visibilityCounter; } }
    /// <summary>
    /// Adds count to this node's counter, keeps the parent's visible-children list in step, and
    /// forwards count to each ancestor. Example: a hidden leaf under a parent whose counter is 2
    /// becomes visible; the leaf goes from 0 to 1, joins the parent's visible list, and the parent
    /// goes from 2 to 3. A count of 0 only resyncs list membership and does not propagate.
    /// </summary>
    public void UpdateVisibilityCounter(int count)
    {
        // Counter does not need further update if it is 0 and count is negative or 0 [zero] (means subsequent calls are not relevant).
        if (m_visibilityCounter == 0 && count <= 0) { return; }

        m_visibilityCounter += count;
        if (m_visibilityCounter < 0) { m_visibilityCounter = 0; }

        if (m_parent == null)
        {
            return;
        }
        // A node with nothing visible leaves the parent's visible list, as does a node the parent
        // no longer lists; RemoveChild runs before m_parent changes. The parent then recomputes
        // its box from scratch.
        if (m_visibilityCounter == 0 || !m_parent.AllChildren.Contains(this))
        {
            if (m_parent.m_visibleChildren.Remove(this))
            {
                m_parent.UpdateBounds(false);
            }
        } else {
            // Joining the visible list only grows the box of the parent and its ancestors
            // (resetHierarchy false), which avoids a full recompute.
            if (!m_parent.m_visibleChildren.Contains(this))
            {
                m_parent.m_visibleChildren.Add(this);
                m_parent.UpdateBounds(false, false);
            }
        }
        // A zero count stops here, so AddChild and RemoveChild can resync a child without changing
        // the ancestors a second time.
        if (count != 0)
        {
            m_parent.UpdateVisibilityCounter(count);
        }
    }

    public bool IsRecentered { get { return m_isRecentered; } }
    /// <summary>Get center position of node</summary>
    public virtual Vector3 GetAnchor() { return m_transform.position; }
    /// <summary>State node center position (not totally)</summary>
    public virtual void SetAnchor(Vector3 position) { m_transform.position = position; }
    /// <summary>Get center position of node (not totally)</summary>
    public virtual Vector3 GetLocalAnchor() { return m_transform.localPosition; }
    /// <summary>Get center (world position) of the node bounds</summary>
    public virtual Vector3 GetCenter() { return m_transform.TransformPoint(GetLocalCenter()); }
    /// <summary>Get center of the node bounds, in node space</summary>
    public virtual Vector3 GetLocalCenter() { return GetNodeAlignedBounds().center; }
    /// <summary>Get extents of the node bounds, along the node axes</summary>
    public virtual Vector3 GetExtents() { return GetNodeAlignedBounds().extents; }

    /// <summary>Bounds of the node pickables in node space (the hierarchy box if the node has none)</summary>
    private Bounds GetNodeAlignedBounds()
    {
        // Callers get this zero-size box at the node origin when there are no active pickables and
        // no valid hierarchy box.
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
        bool found = false;
        if (m_nodeObjects != null)
        {
            foreach (NodeObject nodeObject in m_nodeObjects)
            {
                if (!(nodeObject is Pickable) || !nodeObject.IsActive) { continue; }
                // The world render center is mapped into node space, while the extents returned by
                // GetExtents are used as they are and doubled into a size.
                Vector3 localCenter = m_transform.InverseTransformPoint(nodeObject.GetCenter());
                Bounds objectBounds = new Bounds(localCenter, 2f * nodeObject.GetExtents());
                if (found) { bounds.Encapsulate(objectBounds); } else { bounds = objectBounds; found = true; }
            }
        }
        // Fallback used when no active pickable contributed.
        if (!found && m_hierarchyAABB != null && m_hierarchyAABB.IsValid())
        {
            Vector3 min = m_hierarchyAABB.min, max = m_hierarchyAABB.max;
            for (int i = 0; i < 8; i++)
            {
                // The three low bits of i choose min or max on each axis; for example i = 5
                // (binary 101) gives (max.x, min.y, max.z). Mapping all eight corners into node
                // space and enclosing them keeps the result correct when the node is rotated.
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 localCorner = m_transform.InverseTransformPoint(corner);
                if (found) { bounds.Encapsulate(localCorner); } else { bounds = new Bounds(localCorner, Vector3.zero); found = true; }
            }
        }
        return bounds;
    }

    /// <summary>
    /// Recreated when it is missing or when its Node compares equal to null, as a destroyed Unity
    /// object does, so callers always get a reference that points at this node.
    /// </summary>
    public NodeReference Reference { get { if (m_nodeReference == null || m_nodeReference.Node == null) { m_nodeReference = new NodeReference(this); } return m_nodeReference; } }

    public IVisualRepresentation VisualRepresentation
    {
        get { return _visualRepresentation; }
        set
        {
            _visualRepresentation = value;
            // Going through AssetTransform rebuilds the node object list from the new root. A null
            // value or a null Root leaves the current asset transform in place and only updates
            // the bounds.
            AssetTransform = _visualRepresentation?.Root;
        }
    }
    private IVisualRepresentation _visualRepresentation;

    /// <summary>
    /// Moves to the next variant, then re-applies visibility so that the render and ray-cast state
    /// matches the new objects. It refreshes the first pickable of the new variant, which must have
    /// at least one, and recomputes the bounds of the whole subtree before it calls onDone. When
    /// there is no visual representation, onDone is called at once.
    /// </summary>
    public virtual void SetNextVariant(Action onDone)
    {
        if (VisualRepresentation == null) { onDone?.Invoke(); return; }
        VisualRepresentation.SetNext();
        RefreshVisibility();
        VisualRepresentation.CurrentVariant.Pickables[0].RefreshBounds();
        UpdateBoundsFull();
        onDone?.Invoke();
    }

    /// <summary>
    /// Mirror of SetNextVariant that moves to the previous variant.
    /// </summary>
    public virtual void SetPreviousVariant(Action onDone)
    {
        if (VisualRepresentation == null) { onDone?.Invoke(); return; }
        VisualRepresentation.SetPrevious();
        RefreshVisibility();
        VisualRepresentation.CurrentVariant.Pickables[0].RefreshBounds();
        UpdateBoundsFull();
        onDone?.Invoke();
    }

    public Transform AssetTransform
    {
        get { return m_assetTransform; }
        set
        {
            // A null value keeps the current transform but still triggers the bounds update below,
            // without a collider refresh.
            if (value != null)
            {
                m_assetTransform = value;

                if (m_nodeObjects != null)
                {
                    // Clearing keeps the same list instance that NodeObjects hands out.
                    m_nodeObjects.Clear();
                }
                else
                {
                    m_nodeObjects = new List<NodeObject>();
                }
                // GetComponentsInChildren includes the root itself and, by default, skips inactive
                // GameObjects. Each object found is attached as active, unless the representation
                // has multiple variants.
                NodeObject[] nodeObjects = m_assetTransform.GetComponentsInChildren<NodeObject>();
                if (nodeObjects != null && nodeObjects.Length != 0)
                {
                    for (int i = 0; i < nodeObjects.Length; i++)
                    {
                        AddNodeObject(nodeObjects[i], true);
                    }
                }

                // The objects are notified only after the whole list is rebuilt, so each one can
                // see its siblings.
                for (int i = 0; i < m_nodeObjects.Count; i++)
                {
                    m_nodeObjects[i].OnAssetTransformChanged();
                }
            }
            UpdateBounds(m_assetTransform != null);
        }
    }

    public virtual Vector3 AssetLocalScale
    {
        get
        {
            if (m_assetTransform == null)
            {
                // Without an asset the scale reads as one, and the setter drops the value.
                return Vector3.one;
            }
            return m_assetTransform.localScale;
        }
        set
        {
            if (m_assetTransform != null)
            {
                m_assetTransform.localScale = value;
                // Bounds are recomputed, colliders included, before the scale callback runs, so
                // listeners see the updated boxes.
                UpdateBounds(true);
                if (m_onSetAssetScaleCallback != null)
                {
                    m_onSetAssetScaleCallback();
                }
            }
        }
    }

    public AABB HierarchyAABB
    {
        get { return m_hierarchyAABB; }
    }

    public bool IsAboutToBeDestroyed
    {
        get { return m_isAboutToBeDestroyed; }
    }

    public virtual bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            // Deleting hides the node and restoring shows it, so a change to the deleted state
            // also updates the visibility counter.
            m_isDeleted = value;
            IsVisible = !value;
        }
    }

    public virtual bool IsVisible
    {
        get { return m_isVisible; }
        set
        {
            // Once the counter is initialized, assignments that change nothing are skipped; before
            // that, the first assignment always runs to push the render state.
            if (m_isVisible == value && m_visibilityCounterInitialized) return;
            m_isVisible = value;
            // Inactive node objects are always hidden; active ones follow the node flag.
            foreach (NodeObject nodeObject in m_nodeObjects)
            {
                if (nodeObject.IsActive)
                {
                    nodeObject.Render(m_isVisible);
                }
                else
                {
                    nodeObject.Render(false);
                }
            }
            // Hidden nodes ignore ray casts.
            IgnoreRayCast = !m_isVisible;
            // Only saved nodes (id of zero or more) raise VisibilityChange.
            if (m_id >= 0) { VisibilityChange?.Invoke(); }

            if (m_ignoreNextVisibilityCounterUpdate)
            {
                m_ignoreNextVisibilityCounterUpdate = false;
                return;
            }
            // A first assignment of false is not subtracted because the node was never counted;
            // after that, each real change adds or removes one.
            if (m_visibilityCounterInitialized || value)
            {
                int count = m_isVisible ? 1 : -1;
                UpdateVisibilityCounter(count);
            }
            m_visibilityCounterInitialized = true;
        }
    }

    public Transform Transform
    {
        get { return m_transform; }
    }
    public Node Root
    {
        get { return FindRoot(this); }
    }
    public Node Parent
    {
        get
        {
            return m_parent;
        }
        set
        {
            // Refuses this node or any of its descendants as parent, with IsThisOrChildNode
            // logging the cycle, and returns early when the parent is unchanged.
            if (IsThisOrChildNode(value) || m_parent == value)
            {
                return;
            }
            if (m_parent != null)
            {
                // Detaching first subtracts this node's counter from the old parent chain and
                // removes the node from the old visible list.
                m_parent.RemoveChild(this);
            }
            m_parent = value;
            if (m_parent != null)
            {
                // Attaching adds the counter to the new chain. The Unity transform follows, and
                // assigning Transform.parent keeps the world position.
                m_parent.AddChild(this);
                m_transform.parent = m_parent.m_transform;
            }
            else
            {
                m_transform.parent = null;
            }
        }
    }
    public int ChildCount
    {
        get
        {
            // Counts visible children only; AllChildren includes hidden ones as well.
            return m_visibleChildren.Count;
        }
    }
    /// <summary>
    /// Returns the live list. Iterate ChildrenCopy when the loop can reparent nodes, because Parent
    /// changes edit this list.
    /// </summary>
    public List<Node> Children
    {
        get
        {
            return m_visibleChildren;
        }
    }
    public List<Node> ChildrenCopy
    {
        get
        {
            return new List<Node>(m_visibleChildren);
        }
    }
    public List<Node> AllChildren
    {
        get
        {
            return m_allChildren;
        }
    }
    public List<Node> AllChildrenCopy
    {
        get
        {
            return new List<Node>(m_allChildren);
        }
    }

    public List<NodeObject> NodeObjects
    {
        get
        {
            return m_nodeObjects;
        }
    }

    /// <summary>
    /// return a null node
    /// </summary>
    public static Node Nothing
    {
        get
        {
            return null;
        }
    }

    public bool IsInGroup
    {
        get
        {
            return m_isInGroup;
        }
    }

    public List<NodeReference> GroupNodeRefs
    {
        get
        {
            return m_groupNodesRefs;
        }
    }

    private bool m_isInManipulationMode = false;
    /// <summary>
    /// Hidden nodes already ignore ray casts, so only visible ones update right away;
    /// IgnoreRayCastInternal ors the mode in whenever visibility changes later. The recursion
    /// follows visible children only.
    /// </summary>
    public void SetManipulationMode(bool active, bool recursive = true)
    {
        m_isInManipulationMode = active;
        if (IsVisible) { IgnoreRayCast = active; }
        if (recursive && m_visibleChildren.Count > 0) { for (int i = 0; i < m_visibleChildren.Count; i++) { m_visibleChildren[i].SetManipulationMode(active, recursive); } }
    }

    public bool IgnoreRayCast
    {
        get { return m_ignoreRayCast; }
        private set
        {
            IgnoreRayCastInternal(value);
        }
    }

    protected virtual void IgnoreRayCastInternal(bool ignore)
    {
        // Manipulation mode forces ray casts off, whatever ignore asks for.
        m_ignoreRayCast = ignore || m_isInManipulationMode;
        if (m_nodeObjects.Count > 0)
        {
            for (int i = 0; i < m_nodeObjects.Count; i++)
            {
                m_nodeObjects[i].IgnoreRayCast(m_ignoreRayCast);
            }
        }
    }

    public bool IsScalable
    {
        get
        {
            return m_isScalable;
        }
        set
        {
            m_isScalable = value;
        }
    }

    /// <summary>
    /// The callbacks combine into one multicast delegate, which the AssetLocalScale setter invokes
    /// after each scale change.
    /// </summary>
    public void AddOnSetAssetScaleCallback(Action callback)
    {
        if (m_onSetAssetScaleCallback == null)
        {
            m_onSetAssetScaleCallback = callback;
            return;
        }
        m_onSetAssetScaleCallback += callback;
    }

    /// <summary>
    /// Invoked at the end of each CalculateHierarchyAABB pass over this node.
    /// </summary>
    public void AddOnUpdateBoundsCallback(Action callback)
    {
        if (m_onUpdateBoundsCallback == null)
        {
            m_onUpdateBoundsCallback = callback;
            return;
        }
        m_onUpdateBoundsCallback += callback;
    }

    public void RemoveOnUpdateBoundsCallback(Action callback)
    {
        if (m_onUpdateBoundsCallback != null)
        {
            m_onUpdateBoundsCallback -= callback;
        }
    }

    /// <summary>
    /// Re-applies the current state without changing the counter. m_isVisible is set to the
    /// opposite of the target so the setter's equality check passes, and the skip flag suppresses
    /// counting. The node ends shown only if it was visible and not deleted, so a deleted node is
    /// always hidden. Before initialization, it simply assigns the current value, which initializes
    /// the counter.
    /// </summary>
    public void RefreshVisibility()
    {
        if (!m_visibilityCounterInitialized)
        {
            IsVisible = m_isVisible;
            return;
        }
        m_ignoreNextVisibilityCounterUpdate = true;
        if (m_isVisible && !m_isDeleted)
        {
            m_isVisible = false;
        }
        else
        {
            m_isVisible = true;
        }
        IsVisible = !m_isVisible;
    }

    /// <summary>
    /// Skipped while a ScreenshoterManager instance exists. It rebuilds this node's box from its
    /// own colliders and the stored boxes of its visible children, then moves upward. With
    /// resetHierarchy, the parent recomputes in the same way, stopping at a parent with a negative
    /// id. Without it, the ancestors' boxes are only grown by this box, which is cheaper but never
    /// shrinks them.
    /// </summary>
    public void UpdateBounds(bool updateColliders, bool resetHierarchy = true)
    {
        if (ScreenshoterManager.GetInstance() != null) { return; }
        CalculateHierarchyAABB(this, updateColliders, false);
        if (m_parent != null && m_parent.m_id >= 0)
        {
            if (resetHierarchy)
            {
                m_parent.UpdateBounds(updateColliders);
            }
            else
            {
                m_parent.EncapsulateNodeRecursively(this);
            }
        }
    }

    /// <summary>
    /// Recomputes every visible descendant with a collider refresh, unlike UpdateBounds, which
    /// reuses the stored boxes of visible children. The ancestors then recompute in full.
    /// </summary>
    public void UpdateBoundsFull()
    {
        if (ScreenshoterManager.GetInstance() != null) { return; }
        CalculateHierarchyAABB(this, true, true);
        if (m_parent != null && m_parent.m_id >= 0)
        {
            m_parent.UpdateBounds(true);
        }
    }

    private void UpdateCustomCollidersHierarchyAABB(bool updateColliders)
    {
        // Needs an asset transform, which CalculateHierarchyAABB checks before calling. Disabled
        // colliders are left out.
        CustomCollider[] customColliders = m_assetTransform.GetComponentsInChildren<CustomCollider>();
        if (customColliders != null && customColliders.Length != 0)
        {
            for (int j = 0; j < customColliders.Length; j++)
            {
                CustomCollider customCollider = customColliders[j];
                if (customCollider.enabled)
                {
                    if (updateColliders)
                    {
                        customCollider.UpdateBounds();
                    }
                    m_hierarchyAABB.Encapsulate(customCollider.AABB);
                }
            }
        }
    }

    private void EncapsulateNodeRecursively(Node node)
    {
        // Grows each ancestor's box by the child's box; the walk stops at a parent whose id is
        // zero or less.
        m_hierarchyAABB.Encapsulate(node.m_hierarchyAABB);
        if (m_parent != null && m_parent.m_id > 0)
        {
            m_parent.EncapsulateNodeRecursively(this);
        }
    }

    /// <summary>
    /// Resets the box and adds the asset colliders only when the node itself is visible, then
    /// encloses the box of each visible child. In partial mode, children that are visible
    /// themselves keep their stored box and only the others are recomputed; in full mode every
    /// visible child recurses. The callback runs once the box is final.
    /// </summary>
    private static void CalculateHierarchyAABB(Node root, bool updateColliders, bool allChildren = true)
    {
        if (root == null)
        {
            return;
        }
        root.m_hierarchyAABB.Reset();
        if (root.m_assetTransform != null && root.IsVisible)
        {
            root.UpdateCustomCollidersHierarchyAABB(updateColliders);
        }
        foreach (Node child in root.m_visibleChildren)
        {
            if (!child.IsVisible || allChildren)
            {
                // The recursive call passes allChildren as its updateColliders and keeps the
                // default full mode. A recomputed child therefore refreshes its colliders only in
                // full mode, and it always recurses through its own visible children.
                CalculateHierarchyAABB(child, allChildren);
            }
            root.m_hierarchyAABB.Encapsulate(child.m_hierarchyAABB);
        }
        if (root.m_onUpdateBoundsCallback != null)
        {
            root.m_onUpdateBoundsCallback();
        }
    }

    /// <summary>
    /// Searches the full child tree, hidden children included, and logs an error on a hit; the
    /// Parent setter uses it to refuse cycles.
    /// </summary>
    private bool IsThisOrChildNode(Node node)
    {
        if (node == this)
        {
            Logger.LogError("Cyclic parenting! Node : " + node.m_id + " is itself\n");
            return true;
        }
        if (m_allChildren.Contains(node))
        {
            Logger.LogError("Cyclic parenting! Node : " + node.m_id + " is child of node : " + m_id + " or itself\n");
            return true;
        }
        for (int i = 0; i < m_allChildren.Count; i++)
        {
            if (m_allChildren[i].IsThisOrChildNode(node))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The same search without logging; it returns true for the node itself.
    /// </summary>
    public bool IsInHierarchy(Node node)
    {
        if (node == this)
        {
            return true;
        }
        if (m_allChildren.Contains(node))
        {
            return true;
        }
        for (int i = 0; i < m_allChildren.Count; i++)
        {
            if (m_allChildren[i].IsInHierarchy(node))
                return true;
        }
        return false;
    }

    private Node FindRoot(Node node)
    {
        // Climbs while the parent exists and has a non-negative id. When this node is grouped, the
        // climb continues only through parents whose reference is in this node's group list, so
        // the result is the highest ancestor that is still in the group.
        if (node.m_parent != null && node.m_parent.m_id >= 0)
        {
            if (!m_isInGroup || (m_isInGroup && m_groupNodesRefs.Contains(node.m_parent.Reference)))
            {
                return FindRoot(node.m_parent);
            }
        }
        return node;
    }

    // reset the group on the passed nodes list, set this node to que the passed group
    public void Group(List<NodeReference> groupNodes)
    {
        if (groupNodes != null)
        {
            m_isInGroup = true;
            // The list is stored, not copied, so all members share one instance, and later edits
            // made through any member reach all of them.
            m_groupNodesRefs = groupNodes;
        }
        else
        {
            Logger.LogError("Trying to set node : " + m_id + " in group but group list is undefined\n");
        }
    }

    // add the passed nodes to the already exsiting group
    public void AddToGroup(List<Node> addedNodes)
    {
        // An empty input leaves the grouping unchanged.
        if (addedNodes == null || addedNodes.Count == 0)
        {
            return;
        }
        m_isInGroup = true;
        if (m_groupNodesRefs == null)
        {
            // A new group lists this node first.
            m_groupNodesRefs = new List<NodeReference>();
            m_groupNodesRefs.Add(Reference);
        }
        foreach (Node node in addedNodes)
        {
            // A node that is already grouped brings its whole group along, while an ungrouped node
            // is added once.
            if (node.IsInGroup)
            {
                MiscUtils.AddRangeToList(ref m_groupNodesRefs, node.GroupNodeRefs, false);
            }
            else if (!m_groupNodesRefs.Contains(node.Reference))
            {
                m_groupNodesRefs.Add(node.Reference);
            }
        }
        // Every member, this node included, then points at the same merged list.
        foreach (NodeReference nodeRef in m_groupNodesRefs)
        {
            nodeRef.Node.Group(m_groupNodesRefs);
        }
    }

    // remove this node from the current group
    public void Ungroup()
    {
        m_isInGroup = false;
        if (m_groupNodesRefs != null)
        {
            // The removal edits the shared list, so the remaining members stop listing this node,
            // and this node then drops the list.
            m_groupNodesRefs.Remove(Reference);
            m_groupNodesRefs = null;
        }
    }

    // get the first node object in this layer
    public NodeObject GetFirstNodeObjectInLayer(int layerMask)
    {
        NodeObject ret = null;
        if (m_nodeObjects != null && m_nodeObjects.Count > 0)
        {
            foreach (NodeObject obj in m_nodeObjects)
            {
                // Layer test: layer 8 sets bit 1 << 8 = 256, so any mask containing that bit
                // matches. The first active match in list order wins.
                if (obj.IsActive && (((1 << obj.gameObject.layer) & layerMask) != 0))
                {
                    ret = obj;
                    break;
                }
            }
        }
        return ret;
    }

    // get the first visible node object in this layer
    public NodeObject GetFirstVisibleNodeObjectInLayer(int layerMask)
    {
        // The same search, except that a hidden node yields null.
        if (!m_isVisible)
        {
            return null;
        }
        NodeObject ret = null;
        if (m_nodeObjects != null && m_nodeObjects.Count > 0)
        {
            foreach (NodeObject obj in m_nodeObjects)
            {
                if (obj.IsActive && (((1 << obj.gameObject.layer) & layerMask) != 0))
                {
                    ret = obj;
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// <param name="unregister">
    /// This node should NOT be unregistered from the scene
    /// if there is a registered node with the same id or in the case the
    /// node hasn't been saved yet (temporary node id < -1)
    /// </param>
    public void DestroyComponent(bool unregister, bool immediate)
    {
        // Destroys only this component; the GameObject and the asset stay. In order, it runs the
        // subclass hook, optionally unregisters the node, detaches it from its parent, and hands
        // each child still parented here to this node's own parent, which keeps the subtree in the
        // scene.
        OnDestroyComponent();
        if (unregister)
        {
            SceneManager.GetInstance().UnregisterNode(this);
        }
        if (m_parent != null)
        {
            m_parent.RemoveChild(this);
        }
        // Works on a copy because reparenting edits m_allChildren.
        List<Node> children = AllChildrenCopy;
        for (int i = 0; i < children.Count; i++)
        {
            Node child = children[i];
            if (child.Parent == this)
            {
                child.Parent = m_parent;
            }
        }
        // Marked before Destroy so that FindParentNode ignores this node for the rest of the frame
        // when destruction is deferred.
        m_isAboutToBeDestroyed = true;
        if (immediate)
        {
            DestroyImmediate(this);
        }
        else
        {
            Destroy(this);
        }
    }

    protected virtual void OnDestroyComponent() { }

    /// <summary>
    /// <param name="unregister">
    /// This node should NOT be unregistered from the scene
    /// if there is a registered node with the same id or in the case the
    /// node hasn't been saved yet (temporary node id < -1)
    /// </param>
    public void DestroySelf(bool unregister = true)
    {
        // The children are first handed to the parent; then the asset and the GameObject are
        // destroyed through deferred Destroy calls.
        DestroyComponent(unregister, false);

        DestroyAssetTransformGameobject();

        Destroy(gameObject);
    }

    /// <summary>
    /// This function was named destroy vanilla before.
    /// All usages are search and replaced to DestroySelf.
    /// The name destroy was revered because it collide with the parent class MonoBehavior.
    /// Unity will use MonoBehavior.Destroy when a deprecated node type (like Item or Table) is casted to Node.
    /// </summary>
    public void DestroyRecursively(bool immediate = false)
    {
        // Detaching first removes the subtree's counter and box from the parent chain. The whole
        // subtree is then marked, unregistered and stripped of its assets, and child GameObjects
        // parented under this transform are destroyed along with it.
        if (m_parent != null)
        {
            m_parent.RemoveChild(this);
        }
        DestroyRecursivelyInternal(immediate);
        if (immediate)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void DestroyRecursivelyInternal(bool immediate)
    {
        m_isAboutToBeDestroyed = true;
        SceneManager.GetInstance().UnregisterNode(this);
        OnDestroyComponent();
        DestroyAssetTransformGameobject(immediate);
        // The children are not detached one by one; they are destroyed together with this node.
        for (int i = 0; i < m_allChildren.Count; i++)
        {
            m_allChildren[i].DestroyRecursivelyInternal(immediate);
        }
    }

    public virtual void DestroyAssetTransformGameobject(bool immediate = false)
    {
        // A visual representation destroys its own root; otherwise the raw asset GameObject is
        // destroyed.
        if (VisualRepresentation != null)
        {
            VisualRepresentation.Destroy(immediate);
            VisualRepresentation = null;
        }
        else
        {
            if (m_assetTransform != null)
            {
                if (immediate)
                {
                    DestroyImmediate(m_assetTransform.gameObject);
                }
                else
                {
                    Destroy(m_assetTransform.gameObject);
                }
                m_assetTransform = null;
            }
        }
    }

    public virtual void OnPreClone() { }

    public virtual void OnPostClone(Node referenceNode) { }

    /// <summary>
    /// Children with something visible go through the Parent setter, so their counters,
    /// visible-list entries and bounds follow them. Children with a zero counter are linked
    /// directly to the new node and its Unity transform, which skips that bookkeeping because they
    /// add nothing to either.
    /// </summary>
    public void TransferChildrenTo(Node node)
    {
        List<Node> children = AllChildrenCopy;
        for (int i = 0; i < children.Count; i++)
        {
            Node nodeChild = children[i];
            if (nodeChild.m_visibilityCounter > 0)
            {
                nodeChild.Parent = node;
            }
            else
            {
                nodeChild.m_parent = node;
                nodeChild.Transform.parent = node.Transform;
                node.m_allChildren.Add(nodeChild);
            }
        }
    }

    /// <summary>
    /// Moves this node's content onto another node: the parent, the node objects, the children and
    /// the asset, plus the box, the scale callback, the visibility and the recentered flag.
    /// Visibility is assigned and then refreshed so that the target's render and ray-cast state
    /// match even when the value did not change.
    /// </summary>
    public virtual void CopyTo(Node node)
    {
        if (node.Parent != m_parent)
        {
            node.Parent = m_parent;
        }
        // A new list instance holding the same NodeObject components, which are then retargeted to
        // the new node.
        node.m_nodeObjects = new List<NodeObject>(m_nodeObjects);
        TransferChildrenTo(node);
        for (int i = 0; i < node.m_nodeObjects.Count; i++)
        {
            node.m_nodeObjects[i].Node = node;
        }
        if (VisualRepresentation != null)
        {
            // Set through the property so that the target rebuilds its node object list from the
            // representation root.
            node.VisualRepresentation = VisualRepresentation;
        }
        else
        {
            node.m_assetTransform = m_assetTransform;
        }
        node.m_hierarchyAABB = m_hierarchyAABB;
        node.m_onSetAssetScaleCallback = m_onSetAssetScaleCallback;
        node.IsVisible = IsVisible;
        node.RefreshVisibility();
        node.m_isRecentered = m_isRecentered;
    }

    /// <summary>
    /// Find the Node the passed transform should be part off
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static Node FindParentNode(Transform t)
    {
        // Walks up from t to the first transform tagged as a node and returns its first Node
        // component that is not marked for destruction. It returns null if all of them are marked
        // or if no ancestor is tagged.
        if (t.tag.Equals(LORREDOR.Displayer.Tags.TagDefines.node))
        {
            Node[] components = t.gameObject.GetComponents<Node>();
            foreach (Node node in components)
            {
                if (node.m_isAboutToBeDestroyed == false)
                {
                    return node;
                }
            }
            return null;
        }
        else
        {
            if (t.parent != null)
            {
                return FindParentNode(t.parent);
            }
            else
            {
                return null;
            }
        }
    }

    public virtual void AddNodeObject(NodeObject nodeObject, bool active = true)
    {
        // Duplicates are ignored. With a multi-variant representation, IsActive is left as it is
        // so that the variant decides it; otherwise active is applied. OnInit runs once the object
        // points at this node.
        if (!m_nodeObjects.Contains(nodeObject))
        {
            m_nodeObjects.Add(nodeObject);
            nodeObject.Node = this;
            if (VisualRepresentation == null || (VisualRepresentation != null && !VisualRepresentation.HasMultipleVariants)) { nodeObject.IsActive = active; }
            nodeObject.OnInit();
        }
    }
    public virtual void RemoveNodeObject(NodeObject nodeObject)
    {
        if (m_nodeObjects.Contains(nodeObject))
        {
            m_nodeObjects.Remove(nodeObject);
            nodeObject.Node = null;
        }
    }

    private void AddChild(Node child)
    {
        // Adds the child's counter to this chain, then resyncs the child with a zero count. A
        // child whose counter is above zero joins the visible list, while a child with a counter
        // of 0 returns early and stays out.
        if (!m_allChildren.Contains(child))
        {
            m_allChildren.Add(child);
            UpdateVisibilityCounter(child.m_visibilityCounter);
            child.UpdateVisibilityCounter(0);
        }
    }
    private void RemoveChild(Node child)
    {
        // Counterpart of AddChild. The resync runs after the child has left AllChildren, so the
        // child leaves the visible list and this node recomputes its box.
        if (m_allChildren.Remove(child))
        {
            UpdateVisibilityCounter(-child.m_visibilityCounter);
            child.UpdateVisibilityCounter(0);
        }
    }

    private void FindParent(Transform t)
    {
        // Climbs the transform chain to the nearest ancestor that carries a Node and assigns it
        // through Parent; with no such ancestor, the node becomes parentless.
        if (t == null)
        {
            Logger.LogError("Node : " + m_id + " transform is undefined\n");
            return;
        }
        Transform parent = t.parent;
        if (parent != null)
        {
            Node node = parent.GetComponent<Node>();
            if (node != null)
            {
                Parent = node;
            }
            else
            {
                FindParent(parent);
            }
        }
        else
        {
            Parent = null;
        }
    }

    /// <summary>
    /// Try to find in the hierachy the parent node reference
    /// </summary>
    public void FindParent()
    {
        FindParent(m_transform);
    }

    /// <summary>
    /// Inits the node. This method must always be called to ensure that the node is registered
    /// to the SceneManager
    /// </summary>
    /// <param name="id"> The id. </param>
    protected void Init(int id)
    {
        // Non-negative ids register as existing nodes and the others as new ones. The reference is
        // created here so that it exists from the start.
        m_id = id;
        if (id >= 0)
        {
            SceneManager.GetInstance().RegisterNode(this);
        }
        else
        {
            SceneManager.GetInstance().RegisterNewNode(this);
        }
        m_nodeReference = Reference; // Initial reference is always this node
    }

    public virtual void Awake()
    {
        // Tags the GameObject so that FindParentNode finds it, and creates the lists and box that
        // the other members use without null checks.
        gameObject.tag = LORREDOR.Displayer.Tags.TagDefines.node;
        m_allChildren = new List<Node>();
        m_visibleChildren = new List<Node>();
        m_nodeObjects = new List<NodeObject>();
        m_transform = transform;
        m_hierarchyAABB = new AABB(Vector3.zero, Vector3.zero);
    }

    public virtual void Start()
    {
        // A node that code has not parented before Start attaches to the nearest ancestor Node in
        // the transform hierarchy.
        if (m_parent == null)
        {
            FindParent();
        }
    }

    //------------------------------------------------------------
    //~~ Utils                                                 ~~
    //------------------------------------------------------------
    /// <summary>
    /// Go deep in the heriachy to find all valid nodes children
    /// </summary>
    /// <param name="children"></param>
    /// <param name="directChildrenOnly"></param>
    public void GetChildren(ref List<Node> children, bool directChildrenOnly, bool countDeletedNodes = false, bool countVisibleNodesOnly = false)
    {
        // Appends to the given list without clearing it. Deleted children are skipped unless
        // countDeletedNodes is set, and hidden ones are skipped when countVisibleNodesOnly is set.
        if (m_allChildren == null || m_allChildren.Count == 0)
        {
            return;
        }
        foreach (Node child in m_allChildren)
        {
            // count deleted nodes OR non-deleted nodes
            if (child.IsDeleted == false || countDeletedNodes)
            {
                // count visible nodes OR visible and invisible nodes
                if (countVisibleNodesOnly == false || child.IsVisible)
                {
                    children.Add(child);
                }
            }
            // count direct children only OR go deeper in the hierarchy
            if (directChildrenOnly == false)
            {
                // count visible nodes OR visible and invisible nodes
                if (countVisibleNodesOnly == false || child.VisibilityCounter > 0)
                {
                    // In visible-only mode, the descent stops at children whose counter is zero,
                    // since nothing below them is visible. A hidden child with a visible
                    // descendant is still descended into, although it is not added itself.
                    child.GetChildren(ref children, directChildrenOnly, countDeletedNodes, countVisibleNodesOnly);
                }
            }
        }
    }

    public Node GetFirstVisibleChild(bool directChildrenOnly)
    {
        // Depth-first, pre-order search over the visible-children lists: a child is checked before
        // its descendants, and the first child whose subtree holds a visible, non-deleted node
        // wins.
        foreach (Node child in Children)
        {
            if (!child.IsDeleted && child.IsVisible)
            {
                return child;
            }
            if (!directChildrenOnly)
            {
                Node visibleChild = child.GetFirstVisibleChild(directChildrenOnly);
                if (visibleChild != null)
                {
                    return visibleChild;
                }
            }
        }

        return null;
    }

    public void GetItemsCountRecursive(ref int itemsCount, bool countDeletedNodes, bool countVisibleNodesOnly, bool countRoot = true)
    {
        // count deleted nodes OR non-deleted nodes
        if ((countRoot && (IsDeleted == false || countDeletedNodes)))
        {
            // count visible nodes OR visible and invisible nodes
            if (countVisibleNodesOnly == false || IsVisible)
            {
                ++itemsCount;
            }
        }

        List<Node> children = AllChildren;
        for (int i = 0; i < children.Count; i++)
        {
            children[i].GetItemsCountRecursive(ref itemsCount, countDeletedNodes, countVisibleNodesOnly);
        }
    }

    /// <summary>
    /// Set by RecenterChildren, and carried to the copy by CopyTo.
    /// </summary>
    private bool m_isRecentered = false;
    /// <summary>
    /// Moves the direct children so that their common center becomes the origin of this node
    /// </summary>
    /// <param name="keepAbsolutePosition">Keeps the origin of children</param>
    public void RecenterChildren(bool keepAbsolutePosition = true)
    {
        // A repeat call is ignored only in the DISPLAY project or in a guideline context;
        // elsewhere, recentering runs again.
        if (m_isRecentered) { if (SessionInfo.Instance.Project == Project.DISPLAY || SessionInfo.Instance.GuidelineContext) { return; } }
        List<Node> children = new List<Node>();
        // Uses only direct, non-deleted children.
        GetChildren(ref children, true);
        Vector3 centerWorldPos = RecenterItems(ref children);
        // Moving this node onto the center after the children's local positions have been offset
        // keeps the children in place in the world. Nodes with an id of 0 or less are not moved.
        if (keepAbsolutePosition && m_id > 0) { Transform.position = centerWorldPos; }
        UpdateBoundsFull();
        m_isRecentered = true;
        // The turnover, when one is present, is recalculated after the move.
        LORREDOR.Displayer.Turnover.TurnoverController.GetInstance()?.UpdateTurnover(false);
    }

    public static Vector3 RecenterItems(ref List<Node> elements)
    {
        if (elements.Count < 1)
        {
            return Vector3.zero;
        }
        // The center is the mean of the world positions, with y lowered to the lowest element so
        // the anchor sits on the floor. Example: elements at (0,1,0) and (4,3,0) give the mean
        // (2,2,0) and the center (2,1,0).
        Vector3 centerWorldPos = Vector3.zero;
        float floorHeight = Mathf.Infinity;

        // calculate the new zero anchor of the layout
        foreach (Node node in elements)
        {
            Vector3 itemPosition = node.Transform.position;
            centerWorldPos += itemPosition;

            if (floorHeight > itemPosition.y)
            {
                floorHeight = itemPosition.y;
            }
        }
        centerWorldPos /= (float)elements.Count;
        centerWorldPos.y = floorHeight;

        // counter the any rotation
        if (elements.Count == 1 && elements[0].Transform.localRotation != Quaternion.identity)
        {
            elements[0].Transform.localRotation = Quaternion.identity;
        }

        // A zero center leaves every element where it is.
        if (centerWorldPos == Vector3.zero)
        {
            return Vector3.zero;
        }

        // move all element to the new center
        foreach (Node node in elements)
        {
            Quaternion curRotation = node.Transform.localRotation;
            // The rotation is zeroed while the offset is computed so that InverseTransformPoint
            // measures along unrotated axes, and it is restored afterwards. With unit scale and an
            // unrotated parent at the origin, an element at (4,3,0) with center (2,1,0) gets the
            // local position (2,2,0), which is its offset from the center.
            node.Transform.localRotation = Quaternion.identity;
            node.Transform.localPosition = -node.Transform.InverseTransformPoint(centerWorldPos);
            node.Transform.localRotation = curRotation;
        }

        return centerWorldPos;
    }
}
