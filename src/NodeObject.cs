using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The NodeObject class is one of the base of the displayer. It contains the reference
/// to the Asset node wrapper class, it used to to opertation on asset node
/// as to render it or not... This class is inherited to create several
/// Node entities as Floor Item etc...
/// 
/// member responsible for its own interface to a non-displayer module
/// </summary>
public partial class NodeObject : NodeReferrer, LORREDOR.Displayer.Items.IBoundedObject
{
    /// <summary>
    /// Mesh read from the collider in Awake and kept so that DisableMeshCollider = false can put it
    /// back after it was emptied.
    /// </summary>
    protected CustomMeshCollider m_meshCollider;
    protected Mesh m_meshColliderMesh;

    private bool m_isActive = true;
    public bool IsActive { get { return m_isActive; } set { m_isActive = value; } }

    /// <summary>
    /// Helper to enable/disable the rendering of the node. Do not overload to control rendering
    /// </summary>
    /// <param name="display"> A boolean value indicating if should be rendered or not
    /// i.e. true = render, false = do not render. </param>
    public virtual void Render(bool display)
    {
        if (Renderer != null)
            Renderer.enabled = display;
        // The collider follows the renderer, so a hidden object does not keep a live collider.
        if (m_meshCollider != null)
            m_meshCollider.enabled = display;
    }

    #region colider related
    protected UnityEngine.Renderer m_renderer;
    /// <summary>
    /// The renderer is fetched lazily from this GameObject. While the result is null it is fetched
    /// again on each access, so a renderer added later is still found.
    /// </summary>
    public UnityEngine.Renderer Renderer { get { if (m_renderer == null) { m_renderer = GetComponent<UnityEngine.Renderer>(); } return m_renderer; } set { m_renderer = value; } }
    public bool IsRendererEnabled()
    {
        return Renderer != null && Renderer.enabled;
    }

    /// <summary>
    /// Setter only. True empties the collider mesh and false restores the mesh captured in Awake.
    /// Nothing happens when the GameObject has no CustomMeshCollider.
    /// </summary>
    public bool DisableMeshCollider
    {
        set
        {
            if (m_meshCollider != null)
            {
                if (value)
                {
                    m_meshCollider.SetMesh(null, false);
                }
                else
                {
                    m_meshCollider.SetMesh(m_meshColliderMesh, true);
                }
            }
        }
    }

    /// <summary>
    /// Applies DisableMeshCollider to every NodeObject registered on the same node, this one
    /// included. Null entries in the list are skipped.
    /// </summary>
    public bool DisableMeshCollidersInNode
    {
        set
        {
            List<NodeObject> nodeObjects = Node.NodeObjects;
            for (int i = 0; i < nodeObjects.Count; i++)
            {
                NodeObject nodeObject = nodeObjects[i];
                if (nodeObject != null)
                {
                    nodeObject.DisableMeshCollider = value;
                }
            }
        }
    }

    /// <summary>
    /// Gets the mesh collider.
    /// </summary>
    /// <value> The mesh collider. </value>
    public CustomMeshCollider MeshCollider { get { return m_meshCollider; } }

    /// <summary>
    /// Unitys Awake method override. Gets the mesh collider.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_meshCollider = GetComponent<CustomMeshCollider>();
        if (m_meshCollider != null)
        {
            // The mesh is captured once here. Later changes to the collider mesh are not what
            // DisableMeshCollider = false restores.
            m_meshColliderMesh = m_meshCollider.Mesh;
        }
    }
    #endregion

    protected override bool InitNode()
    {
        if (base.InitNode())
        {
            // Registration only happens when base initialisation succeeds, so a failed InitNode
            // leaves the node's list untouched.
            Node.AddNodeObject(this);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called after being added as NodeObject to a node.
    /// </summary>
    public virtual void OnInit()
    {
    }

    public virtual void IgnoreRayCast(bool ignore)
    {
        // The second argument is true only when the node is visible and this object is active.
        // Either one false passes false.
        SetLayerVisibility(!ignore, Node.IsVisible && IsActive);
    }

    public virtual void OnSetUpAxis() { }

    #region IBoundedObject
    /// <summary>Gets the center (world position) of the rendered object</summary>
    public virtual Vector3 GetCenter() { return Renderer != null ? Renderer.bounds.center : transform.position; }
    /// <summary>Gets the center of the rendered object in node space</summary>
    public virtual Vector3 GetLocalCenter() { return NodeTransform.InverseTransformPoint(GetCenter()); }
    /// <summary>Gets the extents of the rendered object</summary>
    public virtual Vector3 GetExtents() { return Renderer != null ? Renderer.bounds.extents : Vector3.zero; }
    /// <summary>Gets the anchor: the node position</summary>
    public virtual Vector3 GetAnchor() { return NodeTransform.position; }
    /// <summary>Sets the anchor: the node position</summary>
    public virtual void SetAnchor(Vector3 position) { NodeTransform.position = position; }
    /// <summary>Gets the local anchor</summary>
    public virtual Vector3 GetLocalAnchor() { return Vector3.zero; }
    #endregion

    public virtual void OnAssetTransformChanged() { }
}
