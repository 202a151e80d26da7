using LORREDOR.Collision;
using LORREDOR.Utils;
using UnityEngine;

/// <summary>
/// Contains sphere-related information for use as a collider. 
/// Sphere must be uniformly scaled, but it's transform position represents the center of the sphere.
/// </summary>
public class CustomSphereCollider : CustomCollider
{
    /// <summary>
    /// Radius of the sphere. Scale is ignored.
    /// </summary>
    public float m_radius;

    /// <summary>
    /// Get the AABB bounds of the sphere in world space.
    /// </summary>
    public override AABB AABB
    {
        get
        {
            // A cube of side 2 * m_radius around the position, with scale ignored. Radius 0.5 at
            // (1,0,0) gives min (0.5,-0.5,-0.5) and max (1.5,0.5,0.5).
            AABB aabb = new AABB();
            Vector3 center = m_transform.position;
            aabb.Encapsulate(center - m_radius * Vector3.one);
            aabb.Encapsulate(center + m_radius * Vector3.one);
            return aabb;
        }
    }

    /// <summary>
    /// Do the given ray intersect the sphere?
    /// </summary>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="hitInfo">Data structure computed if plane was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    public override bool RayCast(Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        hitInfo = new CustomRaycastHit();
        // If auto reference was not possible, returns here.
        if (distance <= Mathf.Epsilon || (1 << gameObject.layer & layerMask) == 0)
        {
            // Same early exit as the plane: zero-length rays or a layer masked out.
            return false;
        }

        Vector3 center = m_transform.position;

        // Does the sphere cross the ray
        Vector3 intersection;
        // A hit exactly `distance` away still counts.
        if (MathUtils.GetRay3SphereIntersection(ray, center, m_radius, out intersection) && (intersection - ray.origin).magnitude <= distance)
        {
            hitInfo.point = intersection;
            // Points outward from the centre at the hit point.
            hitInfo.normal = (intersection - center).normalized;
            hitInfo.transform = m_transform;
            hitInfo.distance = (intersection - ray.origin).magnitude;
            hitInfo.collider = this;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sphere casting is not supported on spheres; never reports a hit.
    /// </summary>
    public override bool SphereCast(Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        // Always reports no hit, so sphere queries ignore spheres.
        hitInfo = new CustomRaycastHit();
        return false;
    }

    /// <summary>
    /// Not used.
    /// </summary>
    public override void UpdateBounds()
    {}
}
