using LORREDOR.Collision;
using LORREDOR.Utils;
using static LORREDOR.Utils.MathUtils;
using UnityEngine;

/// <summary>
/// Contains plane-related information for use as a collider. 
/// Initial reference will be facing along Z axis. 
/// All rotations/positions will be done relatively to transform component and initial reference.
/// </summary>
public class CustomPlaneCollider : CustomCollider {
    /// <summary>
    /// Size of the plane, in its local coordinates.
    /// </summary>
    public Vector2 m_size = new Vector2();

    /// <summary>
    /// Local right, in world coordinates.
    /// </summary>
    private Vector3 m_right = new Vector3();

    /// <summary>
    /// Local up, in world coordinates.
    /// </summary>
    private Vector3 m_up = new Vector3();

    /// <summary>
    /// Local forward, in world coordinates.
    /// </summary>
    private Vector3 m_forward = new Vector3();

    /// <summary>
    /// Get the AABB bounds of the plane in world space.
    /// </summary>
    public override AABB AABB
    {
        // The box is rebuilt from the current transform on every read, so nothing is cached and
        // UpdateBounds has nothing to refresh.
        get
        {
            AABB aabb = new AABB();
            // Corners lie at plus or minus half the size along m_right and m_forward, with no m_up
            // component, so the plane is flat in local space. For example, m_size (2, 4) gives
            // local corners at ±1 along right and ±2 along forward, before TransformPoint applies
            // position, rotation and scale.
            aabb.Encapsulate(m_transform.TransformPoint(-0.5f * m_size.x * m_right - 0.5f * m_size.y * m_forward));
            aabb.Encapsulate(m_transform.TransformPoint(-0.5f * m_size.x * m_right + 0.5f * m_size.y * m_forward));
            aabb.Encapsulate(m_transform.TransformPoint(0.5f * m_size.x * m_right - 0.5f * m_size.y * m_forward));
            aabb.Encapsulate(m_transform.TransformPoint(0.5f * m_size.x * m_right + 0.5f * m_size.y * m_forward));
            return aabb;
        }
    }

    /// <summary>
    /// Set up axis with default value on awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Runs once at component creation and sets the normal along local +Y. A SetUpAxis call
        // made before this Awake would be overwritten.
        SetUpAxis(Axis.Y);
    }

    /// <summary>
    /// Init the right, up and forward variables using the initial reference.
    /// </summary>
    /// <param name="upAxis"></param>
    public void SetUpAxis(Axis upAxis)
    {
        // m_up is the normal, and m_right and m_forward are the in-plane axes spanned by m_size.x
        // and m_size.y. A value not listed here leaves the previous axes untouched.
        switch (upAxis)
        {
            case Axis.X:
                m_right = Vector3.forward;
                m_up = Vector3.right;
                m_forward = Vector3.up;
                break;
            case Axis.Y:
                m_right = Vector3.right;
                m_up = Vector3.up;
                m_forward = Vector3.forward;
                break;
            case Axis.Z:
                m_right = Vector3.right;
                m_up = Vector3.forward;
                m_forward = Vector3.up;
                break;
        }
    }

    /// <summary>
    /// See the raytrace function.
    /// </summary>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="hitInfo">Data structure computed if plane was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    public override bool RayCast(Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        // Out parameter is assigned first so every return path leaves it set.
        hitInfo = new CustomRaycastHit();
        // If auto reference was not possible, returns here.
        if (distance <= Mathf.Epsilon || (1 << gameObject.layer & layerMask) == 0)
        {
            // Zero-length rays and layers outside the mask never hit. Shift binds tighter than &,
            // so layer 8 tests bit 256 of layerMask.
            return false;
        }

        // Data cache by subdivision type
        Vector3 position = m_transform.position;
        // TransformDirection ignores scale, so these three are unit vectors. Scale is applied
        // separately to the half-extents below.
        Vector3 normal = m_transform.TransformDirection(m_up);
        Vector3 right = m_transform.TransformDirection(m_right);
        Vector3 forward = m_transform.TransformDirection(m_forward);
        Vector3 scale = m_transform.lossyScale;

        // Test the ray against the plane intersection
        Plane3 plane = new Plane3(normal, position);
        Vector3 rayInter;
        // The plane passes through the transform position. If there is no intersection, there is
        // no hit.
        if (GetRay3Plane3Intersection(ray, plane, out rayInter))
        {
            // A dot product with a unit axis gives the signed offset along that axis. The
            // half-extent takes the lossyScale component on that axis: m_right = right,
            // lossyScale.x 2 and m_size.x 4 give a limit of 4. Points exactly on an edge or at
            // exactly `distance` still count as hits.
            if (Mathf.Abs(Vector3.Dot(rayInter - position, right)) <= 0.5f * Vector3.Scale(scale, m_right).magnitude * m_size.x &&
                Mathf.Abs(Vector3.Dot(rayInter - position, forward)) <= 0.5f * Vector3.Scale(scale, m_forward).magnitude * m_size.y &&
                (rayInter - ray.origin).magnitude <= distance)
            {
                hitInfo.point = rayInter;
                // Always the m_up side of the plane, whichever side the ray came from.
                hitInfo.normal = normal;
                hitInfo.transform = m_transform;
                // Measured from the ray origin, so the length of ray.direction does not affect it.
                hitInfo.distance = (rayInter - ray.origin).magnitude;
                hitInfo.collider = this;
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Draws plane in scene view, mainly for debugging.
    /// </summary>
    /// <param name="color">Color of the lines.</param>
    /// <param name="overlay">Should the lines be renderered on top of the scene?</param>
    public void Draw(Color color, bool overlay)
    {
        // Same corners as the AABB getter; keep the two in step.
        Vector3 topLeft = m_transform.TransformPoint(-0.5f * m_size.x * m_right - 0.5f * m_size.y * m_forward);
        Vector3 topRight = m_transform.TransformPoint(-0.5f * m_size.x * m_right + 0.5f * m_size.y * m_forward);
        Vector3 bottomLeft = m_transform.TransformPoint(0.5f * m_size.x * m_right - 0.5f * m_size.y * m_forward);
        Vector3 bottomRight = m_transform.TransformPoint(0.5f * m_size.x * m_right + 0.5f * m_size.y * m_forward);

        // Topleft
        DrawUtils.DrawLine(topLeft, topRight, color, overlay);
        // With the next two lines this closes the loop topLeft, topRight, bottomRight, bottomLeft;
        // diagonals are never drawn.
        DrawUtils.DrawLine(topLeft, bottomLeft, color, overlay);

        // Bottom right
        DrawUtils.DrawLine(topRight, bottomRight, color, overlay);
        DrawUtils.DrawLine(bottomRight, bottomLeft, color, overlay);
    }

    /// <summary>
    /// Sphere casting is not supported on planes; never reports a hit.
    /// </summary>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="radius">The radius of the sphere traveling through the ray.</param>
    /// <param name="hitInfo">Data structure computed if plane was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    public override bool SphereCast(Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        // Out value is set only to satisfy the signature; sphere queries always pass through
        // planes.
        hitInfo = new CustomRaycastHit();
        return false;
    }

    /// <summary>
    /// Not used but could be if multiple transformations on vertices were made (such as bones deformations...).
    /// </summary>
    public override void UpdateBounds()
    {}
}
