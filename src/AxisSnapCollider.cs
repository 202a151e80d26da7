/*
 * Snaps a dragged node onto the line through this collider's pivot along its forward axis, aligns
 * the node's up and right axes to the collider's, and calls the item's drop hook. Start draws the
 * collider mesh as a hidden red translucent overlay and computes the pivot offset from the mesh
 * bounds. Each TrySnap shows the overlay and sets a deadline two frames ahead, and Update hides it
 * and disables the component once that frame arrives. The overlay therefore stays visible only
 * while TrySnap keeps being called. BaseAxisSnapCollider turns off hanger behaviour: no item
 * anchor offset is added, and the plain OnDrop hook is called.
 */
using UnityEngine;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/AxisSnapCollider")]
public class AxisSnapCollider : SnapCollider
{
    /***************************************
     * @brief   Public declarations.
     */

    public AxisSnapColliderAnchorPosition m_axisSnapAnchorPosition;

    /***************************************
     * @brief   Private declarations.
     */

    private Renderer m_renderer;
    /// <summary>
    /// Frame at which Update hides the overlay again. TrySnap sets it to the current frame plus
    /// two.
    /// </summary>
    private int m_disableRendererFrameNumber;

    /// <summary>
    /// Local-space offset from the transform origin to the snap pivot, chosen in Start from
    /// m_axisSnapAnchorPosition.
    /// </summary>
    private Vector3 m_axisSnapPivotLocalOffset = Vector3.zero;

    /***************************************
     * @brief   Initialization and updating.
     */
    public override void Start()
    {
        base.Start();

        // Cache mesh collider reference
        CustomMeshCollider meshCollider = GetComponent<CustomMeshCollider>();
        // Giving the MeshFilter the collider's mesh makes the overlay renderer draw exactly the
        // snapping shape.
        GetComponent<MeshFilter>().sharedMesh = meshCollider.Mesh;

        // Setup transparent material
        Material transpMat = new Material(GraphicsManager.GetInstance().m_transparentColorOverlayShader);
        transpMat.color = new Color(1, 0, 0, 0.3f);

        // Hide renderer by default
        m_renderer = GetComponent<Renderer>();
        // The overlay starts hidden and only appears while TrySnap is being called.
        m_renderer.enabled = false;
        m_renderer.material = transpMat;

        switch (m_axisSnapAnchorPosition)
        {
            case AxisSnapColliderAnchorPosition.Center: m_axisSnapPivotLocalOffset = Vector3.zero; break;
            case AxisSnapColliderAnchorPosition.Top:
                if(meshCollider != null)
                {
                    Bounds mBounds = meshCollider.Mesh.bounds;
                    Vector3 scaledExtents = mBounds.extents;
                    // Only the y extent is used, scaled by localScale.y. Example: bounds center
                    // (0,0.5,0), extent y 0.5 and scale y 2 give the offset (0,1.5,0).
                    scaledExtents.Scale(m_transform.localScale);

                    m_axisSnapPivotLocalOffset =
                        new Vector3(0, scaledExtents.y, 0) +
                        mBounds.center;
                }
                else
                {
                    Logger.LogError("Unable to find mesh collider! Destroying component.\n");
                    Destroy(this);
                    return;
                }
                break;
            default: m_axisSnapPivotLocalOffset = Vector3.zero; break;
        }
    }

    /// <summary>
    /// When the deadline frame is reached, the overlay is hidden and the component disables itself,
    /// so Update stops running until TrySnap enables it again.
    /// </summary>
    private void Update()
    {
        // Only visible for a specific frame
        if (Time.frameCount >= m_disableRendererFrameNumber)
        {
            if (m_renderer != null)
            {
                m_renderer.enabled = false;
            }
            this.enabled = false;
        }
    }

    /***************************************
     * @brief   Snap effector's axis.
     */
    public virtual bool IsHanger => true;

    public override bool TrySnap(Node effector)
    {
        // Enable the renderer
        if (m_renderer != null)
        {
            // The renderer is enabled only when it is hidden. If Start has not cached it yet, it
            // is fetched here but not shown on this call.
            if (!m_renderer.enabled)
            {
                m_renderer.enabled = true;
                this.enabled = true;
            }
        }
        else
        {
            m_renderer = GetComponent<Renderer>();
        }
        // Every call pushes the deadline forward. A call on frame 100 keeps the overlay until
        // frame 102 unless another call comes first.
        m_disableRendererFrameNumber = Time.frameCount + 2;

        Vector3 snapColliderRight = m_transform.right;
        Vector3 snapColliderUp = m_transform.up;
        // World position of the pivot. TransformDirection applies rotation but not scale to the
        // offset.
        Vector3 snapColliderPos = m_transform.position + m_transform.TransformDirection(m_axisSnapPivotLocalOffset);
        Vector3 anchor = effector.GetAnchor();
        Vector3 anchorToRef = anchor - snapColliderPos;

        // Check for hanger
        Vector3 axisSnappedAnchor = Vector3.zero;
        Item item = effector as Item;
        // Only hanger colliders add the item's AxisSnapAnchorOffset to the snapped anchor.
        // BaseAxisSnapCollider leaves it at zero.
        if(item != null && IsHanger)
        {
            axisSnappedAnchor = item.AxisSnapAnchorOffset;
        }

        // Project on plane formed by the snapping transform axes passing through its origin
        anchor -= Vector3.Dot(anchorToRef, snapColliderRight) * snapColliderRight
                + Vector3.Dot(anchorToRef, snapColliderUp) * snapColliderUp
                - axisSnappedAnchor;

        // Subtracting the right and up components of anchorToRef leaves only the forward
        // component. With the pivot at the origin, right = x and up = y, the anchor (2,3,5)
        // becomes (0,0,5) plus the hanger offset.
        effector.SetAnchor(anchor);

        // Set rotation
        Vector3 effUp = effector.Transform.up;
        Vector3 colUp = snapColliderUp;

        // For the case when up vector are opposite
        if(Vector3.Dot(effUp, colUp) > -1 + MathUtils.dotEpsilon)
        {
            // Rotating by the angle about the cross product maps effUp onto colUp. When the
            // vectors are nearly opposite the cross product vanishes, so the else branch flips 180
            // degrees about the collider's right axis instead.
            float angle = Vector3.Angle(effUp, colUp);
            Vector3 cross = Vector3.Cross(effUp, colUp);
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(snapColliderRight, 180.0f, Space.World);
        }

        // This runs after the up axes match, so both right vectors are perpendicular to the shared
        // up. Their cross product then lies along up, and this rotation keeps the up alignment.
        Vector3 effR = effector.Transform.right;
        Vector3 colR = snapColliderRight;

        // For the case when colliderR and effectorR vectors are opposite
        if(Vector3.Dot(effR, colR) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effR, colR);
            Vector3 cross = Vector3.Cross(effR, colR);
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(snapColliderUp, 180.0f, Space.World);
        }

        // Call item hook
        if (item != null)
        {
            // Hangers get OnDropAxisSnap, and non-hanger colliders get the plain OnDrop.
            if(IsHanger)
            {
                item.OnDropAxisSnap(Node);
            }
            else
            {
                item.OnDrop(Node);
            }
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        // The method returns true even when the effector is not an Item and no hook was called.
        return true;
    }
}

/// <summary>
/// Axis snap without the hanger offset and hanger hook.
/// </summary>
public class BaseAxisSnapCollider : AxisSnapCollider
{
    public override bool IsHanger => false;
}
