using LORREDOR;
using LORREDOR.Collision;
using LORREDOR.Utils;
using static LORREDOR.Utils.MathUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains mesh-related information for use as a collider. 
/// </summary>
public class CustomMeshCollider : CustomCollider
{
    /// <summary>
    /// Static counter of BVH binning. Can be overriden globally.
    /// </summary>
    private static int m_bvhBinsCount = 8;
    private static int m_minBvhTrianglesCount = 10000;
    /// <summary>
    /// Raytrace results per collider, reused between calls.
    /// </summary>
    private static Dictionary<CustomMeshCollider, MathUtils.Triangle3InterInfo> m_triangleHitInfos = new Dictionary<CustomMeshCollider, MathUtils.Triangle3InterInfo>();
    /// <summary>
    /// Should a back face be considered when raycasting on a mesh?
    /// </summary>
    private bool m_cullBackFaces = true;
    /// <summary>
    /// The mesh.
    /// </summary>
    public Mesh m_mesh;
    /// <summary>
    /// Whether a BVH is used to speed up raytracing. Reset to false on init.
    /// </summary>
    public bool m_useBVH;

    /// <summary>
    /// When accessing triangles, precompute them if mesh was not precomputed
    /// </summary>
    private int[] m_triangles;

    /// <summary>
    /// When accessing vertices, precompute them if mesh was not precomputed
    /// </summary>
    private Vector3[] m_vertices;

    /// <summary>
    /// When accessing normals, precompute them if mesh was not precomputed
    /// </summary>
    private Vector3[] m_normals;

    /// <summary>
    /// When accessing uv, precompute them if mesh was not precomputed
    /// </summary>
    private Vector2[] m_uv;

    /// <summary>
    /// When accessing uv2, precompute them if mesh was not precomputed
    /// </summary>
    private Vector2[] m_uv2;

    /// <summary>
    /// BVH for faster raytracing.
    /// </summary>
    private BVH m_bvh;

    /// <summary>
    /// Should a back face be considered when raycasting on a mesh?
    /// </summary>
    public bool CullBackFaces
    {
        // Read only by the ray casts; the sphere casts do not pass this flag on.
        get { return m_cullBackFaces; }
        set { m_cullBackFaces = value; }
    }

    /// <summary>
    /// Is the mesh shared or was is made by GPU? This bool is used when SetMesh is called, to know if the older mesh has to be destroyed to free memory.
    /// </summary>
    private bool _currentMeshIsShared = true;

    /// <summary>
    /// Getter to the mesh.
    /// </summary>
    public Mesh Mesh
    {
        // Read-only; replace the mesh through SetMesh so the cached arrays and BVH are reset with
        // it.
        get { return m_mesh; }
    }

    /// <summary>
    /// Setter to the mesh, when the mesh changed to update other values. Avoids the user not calling some functions. 
    /// </summary>
    public void SetMesh(Mesh newMesh, bool meshIsShared = true)
    {
        // Ownership rule: a mesh passed with meshIsShared false belongs to this collider and is
        // destroyed when replaced, while a shared mesh is left alone.
        if (m_mesh != null && !_currentMeshIsShared)
        {
            GameObject.DestroyImmediate(m_mesh);
        }

        m_mesh = newMesh;

        // This flag describes the new mesh and decides whether the next SetMesh destroys it.
        _currentMeshIsShared = meshIsShared;

        // The cached arrays were copied from the old mesh, so they are dropped and the getters
        // reload them from the new one.
        m_triangles = null;
        m_vertices = null;
        m_normals = null;
        m_uv = null;
        m_uv2 = null;

        // The BVH was built for the old mesh and cannot be reused.
        m_bvh = null;

        InitBVH();
    }

    /// <summary>
    /// Getter to triangles. Returns the mesh data if the mesh was precomputed, otherwise, returns precomputed data.
    /// </summary>
    public int[] Indices
    {
        get
        {
            // When a BVH is available its index array is used, because FillHitInfoData reads
            // triangle indices from that same source.
            if (m_bvh != null && m_bvh.IsAvailable)
            {
                return m_bvh.Indices;
            }

            if (m_triangles == null && m_mesh != null)
            {
              // Mesh.triangles returns a new copy on each access, so the result is cached here.
              // This stays null while there is no mesh.
              m_triangles = m_mesh.triangles;
            }

            return m_triangles;
        }
    }

    /// <summary>
    /// Getter to vertices. Returns the mesh data if the mesh was precomputed, otherwise, returns precomputed data.
    /// </summary>
    public Vector3[] Vertices
    {
        get
        {
            // Cached like the indices; this stays null while there is no mesh.
            if (m_vertices == null && m_mesh != null)
            {
                m_vertices = m_mesh.vertices;
            }
            return m_vertices;
        }
    }

    /// <summary>
    /// Getter to normals. Returns the mesh data if the mesh was precomputed, otherwise, returns precomputed data.
    /// </summary>
    public Vector3[] Normals
    {
        get
        {
            if (m_normals == null && m_mesh != null)
            {
                m_normals = m_mesh.normals;
            }
            return m_normals;
        }
    }

    /// <summary>
    /// Getter to Uv. Returns the mesh data if the mesh was precomputed, otherwise, returns precomputed data.
    /// </summary>
    public Vector2[] Uv
    {
        get
        {
            if (m_uv == null && m_mesh != null)
            {
                m_uv = m_mesh.uv;
            }
            return m_uv;
        }
    }

    /// <summary>
    /// Getter to Uv2. Returns the mesh data if the mesh was precomputed, otherwise, returns precomputed data.
    /// </summary>
    public Vector2[] Uv2
    {
        get
        {
            if (m_uv2 == null && m_mesh != null)
            {
                m_uv2 = m_mesh.uv2;
            }
            return m_uv2;
        }
    }

    /// <summary>
    /// Getter to BVH. Used outside of this class to test the BVH (used for debugging)
    /// </summary>
    public BVH BVH
    {
        get
        {
            return m_bvh;
        }
    }

    /// <summary>
    /// Getter to get the AABB bounds of the BVH in world space.
    /// </summary>
    public override AABB AABB
    {
        get
        {
            AABB aabb = new AABB();
            // The BVH root box is returned as it is, with no transform applied.
            if (m_bvh != null && m_bvh.IsAvailable)
            {
                aabb.Set(m_bvh.RootAABB);
                return aabb;
            }
            else if (m_mesh != null)
            {
                Bounds bounds = m_mesh.bounds;
                Vector3 min = bounds.min;
                Vector3 max = bounds.max;
                // All eight corners are transformed so the world box still encloses a rotated
                // mesh. For example, a unit cube turned 45 degrees about y spans about 1.41 in x
                // rather than 1.
                aabb.Encapsulate(m_transform.TransformPoint(min));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(min.x, min.y, max.z)));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(min.x, max.y, min.z)));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(min.x, max.y, max.z)));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(max.x, min.y, min.z)));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(max.x, min.y, max.z)));
                aabb.Encapsulate(m_transform.TransformPoint(new Vector3(max.x, max.y, min.z)));
                aabb.Encapsulate(m_transform.TransformPoint(max));
                return aabb;
            }
            else
            {
                // Without a mesh this gives an empty box at the world origin, not at the
                // transform's position.
                aabb.SetMinMax(Vector3.zero, Vector3.zero);
                return aabb;
            }
        }
    }

    /// <summary>
    /// Get components on awake, init the mesh and the BVH state. Also, call the base awake function.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // A mesh assigned in the inspector takes precedence. Otherwise the MeshFilter is tried
        // first, then the SkinnedMeshRenderer. sharedMesh avoids creating a per-instance copy, and
        // the shared flag stays true so SetMesh will not destroy it.
        if (m_mesh == null)
        {
            MeshFilter meshFilter = this.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                m_mesh = meshFilter.sharedMesh;
            }
            else
            {
                SkinnedMeshRenderer skinnedMeshRenderer = this.GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                {
                    m_mesh = skinnedMeshRenderer.sharedMesh;
                }
            }
        }

        InitBVH();
    }

    /// <summary>
    /// Release the memory used by temporary precomputed data.
    /// </summary>
    public void ReleaseTempData()
    {
        // After this the getters copy the arrays from the mesh again on their next access.
        m_triangles = null;
        m_vertices = null;
        m_normals = null;
        m_uv = null;
        m_uv2 = null;
    }

    /// <summary>
    /// Disable BVH use and release temporary data.
    /// </summary>
    private void InitBVH()
    {
        m_useBVH = false;
        ReleaseTempData();
    }

    /// <summary>
    /// Same as calling triangle ray colliders, but with a CustomMeshCollider when the collider is not actually based on a triangle.
    /// Please note that faster results may be obtenined when using same-kind collider rather than mixed CustomMeshCollider/TriangleMeshCollider raycasts.
    /// Ray is in world reference.
    /// </summary>
    /// <param name="colliders">CustomMeshCollider to test.</param>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    /// <returns></returns>
    public static bool RayCast(CustomMeshCollider[] colliders, Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        // The out parameter must be assigned before any return. A null or empty array gives no
        // hit.
        hitInfo = new CustomRaycastHit();
        if (colliders == null || colliders.Length == 0)
        {
            return false;
        }

        // The dictionary is static and shared by every call, so results from the previous call are
        // discarded first.
        m_triangleHitInfos.Clear();

        // Store the raytrace results for each collider.
        for (int i = 0; i < colliders.Length; i++)
        {
            CustomMeshCollider collider = colliders[i];
            MathUtils.Triangle3InterInfo triangleInfo;
            if (RayCast(collider, ray, out triangleInfo, distance, layerMask))
            {
                // Dictionary.Add throws if the same collider appears twice in the array.
                m_triangleHitInfos.Add(collider, triangleInfo);
            }
        }

        if (m_triangleHitInfos.Count > 0)
        {
            // Find the closest triangle intersection result to the ray origin.
            CustomMeshCollider closestCollider = null;
            MathUtils.Triangle3InterInfo closestTriangleInfo = new MathUtils.Triangle3InterInfo();
            // Starting at infinity lets the first hit win. The strict comparison keeps the entry
            // seen first on equal distances.
            closestTriangleInfo.distance = float.PositiveInfinity;
            foreach (var item in m_triangleHitInfos)
            {
                MathUtils.Triangle3InterInfo triangleInfo = item.Value;
                if (triangleInfo.distance < closestTriangleInfo.distance)
                {
                    closestTriangleInfo = triangleInfo;
                    closestCollider = item.Key;
                }
            }

            // Fills intersection data infos.
            FillHitInfoData(closestCollider, closestTriangleInfo, out hitInfo);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as sphere intersection colliders, but with a CustomMeshCollider when the collider is not actually based on a triangle.
    /// Please note that faster results may be obtenined when using same-kind collider rather than mixed CustomMeshCollider/TriangleMeshCollider raycasts.
    /// </summary>
    /// <param name="colliders">The colliders to test.</param>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="radius">The radius of the sphere traveling through the ray.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    public static bool SphereCast(CustomMeshCollider[] colliders, Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        // Same flow as the ray version, with a sphere of the given radius swept along the ray.
        hitInfo = new CustomRaycastHit();
        if (colliders == null || colliders.Length == 0)
        {
            return false;
        }

        m_triangleHitInfos.Clear();

        // Store the raytrace results for each collider.
        for (int i = 0; i < colliders.Length; i++)
        {
            CustomMeshCollider collider = colliders[i];
            MathUtils.Triangle3InterInfo triangleInfo;
            if (SphereCast(collider, ray, radius, out triangleInfo, distance, layerMask))
            {
                m_triangleHitInfos.Add(collider, triangleInfo);
            }
        }

        if (m_triangleHitInfos.Count > 0)
        {
            // Find the closest triangle intersection result to the ray origin.
            CustomMeshCollider closestCollider = null;
            MathUtils.Triangle3InterInfo closestTriangleInfo = new MathUtils.Triangle3InterInfo();
            closestTriangleInfo.distance = float.PositiveInfinity;
            foreach (var item in m_triangleHitInfos)
            {
                MathUtils.Triangle3InterInfo triangleInfo = item.Value;
                if (triangleInfo.distance < closestTriangleInfo.distance)
                {
                    closestTriangleInfo = triangleInfo;
                    closestCollider = item.Key;
                }
            }

            // Fills intersection data infos.
            FillHitInfoData(closestCollider, closestTriangleInfo, out hitInfo);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as calling triangle ray collider, but with a CustomMeshCollider when the collider is not actually based on a triangle.
    /// Ray is in world reference.
    /// </summary>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    /// <returns></returns>
    public override bool RayCast(Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        hitInfo = new CustomRaycastHit();
        MathUtils.Triangle3InterInfo triangleInfo;
        // The single-collider path uses the same test and fill as the array version.
        if (!RayCast(this, ray, out triangleInfo, distance, layerMask))
        {
            return false;
        }
        FillHitInfoData(this, triangleInfo, out hitInfo);
        return true;
   }

    /// <summary>
    /// Same as sphere intersection collider, but with a CustomMeshCollider when the collider is not actually based on a triangle.
    /// </summary>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="radius">The radius of the sphere traveling through the ray.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    public override bool SphereCast(Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask)
    {
        hitInfo = new CustomRaycastHit();
        MathUtils.Triangle3InterInfo triangleInfo;
        if (!SphereCast(this, ray, radius, out triangleInfo, distance, layerMask))
        {
            return false;
        }
        FillHitInfoData(this, triangleInfo, out hitInfo);
        return true;
    }

    /// <summary>
    /// Does the given ray intersect the mesh? Result returned as MathUtils::Triangle3InterInfo. Ray is in world reference.
    /// </summary>
    /// <param name="collider">CustomMeshCollider to test.</param>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    private static bool RayCast(CustomMeshCollider collider, Ray ray, out MathUtils.Triangle3InterInfo hitInfo, float distance, int layerMask)
    {
        // A distance at or below Epsilon, or a layer missing from layerMask, gives no hit. Shift
        // binds tighter than &, so layer 8 tests bit 256: a mask of 256 passes and 255 fails.
        hitInfo = new MathUtils.Triangle3InterInfo();
        // If auto reference was not possible, returns here.
        if (distance <= Mathf.Epsilon || (1 << collider.gameObject.layer & layerMask) == 0)
        {
            return false;
        }

        // If the collider uses BVH, perform the test. BVH is in local space.
        if (collider.m_bvh != null && collider.m_bvh.IsAvailable)
        {
            // A miss in the BVH returns false without falling back to the per-triangle test.
            if (collider.m_bvh.RayCast(ray, out hitInfo, distance, layerMask, collider.m_cullBackFaces))
            {
                return true;
            }
        }
        // Perform a linear time algorithm test otherwise. Ray is converted to local space.
        else
        {
            Triangle3InterInfo[] allHitsInfo = null;
            int[] triangles = collider.Indices;
            Vector3[] vertices = collider.Vertices;
            // Indices is null when there is no mesh.
            if (triangles == null) return false;
            // The ray is passed in world space together with the transform. The test covers the
            // whole index array, from 0 to its length.
            GetRay3MeshIntersection(ray, collider.m_transform, triangles, vertices, 0, triangles.Length, collider.m_cullBackFaces, out allHitsInfo);
            if (allHitsInfo != null && allHitsInfo.Length > 0)
            {
                // Sorting ascending puts the closest hit first.
                if (allHitsInfo.Length > 1) Array.Sort(allHitsInfo, delegate(MathUtils.Triangle3InterInfo hitInfo1, MathUtils.Triangle3InterInfo hitInfo2) 
                {
                    if(hitInfo1.distance < hitInfo2.distance) 
                        return -1; 
                    else if(hitInfo1.distance > hitInfo2.distance) 
                        return 1; 
                    else 
                        return 0; 
                });
                hitInfo = allHitsInfo[0];
                // Only the nearest hit needs checking against the limit; if it is beyond the
                // limit, every other hit is too.
                if (hitInfo.distance > distance) return false;
                return true;
            }
        }
        return false;
        
    }

    /// <summary>
    /// Does the spherecast hit the mesh? Result returned as MathUtils::Triangle3InterInfo. Ray is in world reference.
    /// </summary>
    /// <param name="collider">CustomMeshCollider to test.</param>
    /// <param name="ray">Ray in which to raycast.</param>
    /// <param name="radius">The radius of the sphere traveling through the ray.</param>
    /// <param name="hitInfo">Data structure computed if triangle was hit by the ray.</param>
    /// <param name="distance">Length of the ray</param>
    /// <param name="layerMask">Bitfield layer mask query.</param>
    private static bool SphereCast(CustomMeshCollider collider, Ray ray, float radius, out MathUtils.Triangle3InterInfo hitInfo, float distance, int layerMask)
    {
        // Same guards as the ray cast, including the layer bit test.
        hitInfo = new MathUtils.Triangle3InterInfo();
        // If auto reference was not possible, returns here.
        if (distance <= Mathf.Epsilon || (1 << collider.gameObject.layer & layerMask) == 0)
        {
            return false;
        }

        // If the collider uses BVH, perform the test. BVH is in local space.
        if (collider.m_bvh != null && collider.m_bvh.IsAvailable)
        {
            // A miss in the BVH returns false without a per-triangle fallback.
            if (collider.m_bvh.SphereCast(ray, radius, out hitInfo, distance, layerMask))
            {
                return true;
            }
        }
        // Perform a linear time algorithm test otherwise. Ray is converted to local space.
        else
        {
            Triangle3InterInfo[] allHitsInfo = null;
            int[] triangles = collider.Indices;
            Vector3[] vertices = collider.Vertices;
            if (triangles == null) return false;
            GetMovingSphereMeshIntersection(radius, ray, collider.m_transform, triangles, vertices, 0, triangles.Length, true, out allHitsInfo);
            if (allHitsInfo != null && allHitsInfo.Length > 0)
            {
                if (allHitsInfo.Length > 1) Array.Sort(allHitsInfo, delegate(MathUtils.Triangle3InterInfo hitInfo1, MathUtils.Triangle3InterInfo hitInfo2) 
                {
                    if (hitInfo1.distance < hitInfo2.distance) 
                        return -1; 
                    else if (hitInfo1.distance > hitInfo2.distance) 
                        return 1; 
                    else 
                        return 0; 
                });
                // The nearest hit is checked against distance; farther ones cannot fall inside it.
                hitInfo = allHitsInfo[0];
                if (hitInfo.distance > distance) return false;
                return true;
            } // else no hit
        }
        return false;
    }

    /// <summary>
    /// Fill data structure describing a raytrace hit, based on triangle raytrace result.
    /// Ray is in world reference.
    /// </summary>
    /// <param name="collider">CustomMeshCollider which was hit.</param>
    /// <param name="triangleHitInfo">Data structure containing triangle raytrace hit information.</param>
    /// <param name="hitInfo">Data structure of full, collider raytrace hit information.</param>
    private static void FillHitInfoData(CustomMeshCollider collider, MathUtils.Triangle3InterInfo triangleHitInfo, out CustomRaycastHit hitInfo)
    {
        // Fill in essential data based on triangle info
        hitInfo = new CustomRaycastHit();
        hitInfo.barycentricCoords = triangleHitInfo.barycentricCoords;
        hitInfo.collider = collider;
        hitInfo.distance = triangleHitInfo.distance;
        // triangleIndex is read as an offset into the index array, not a triangle number.
        hitInfo.triangleIndex = triangleHitInfo.triangleIndex;
        hitInfo.transform = collider.m_transform;

        // Get triangle indices
        int[] triangles = null;
        // Indices must come from the same array the hit was found in, or the offset points at
        // another triangle.
        if (collider.m_bvh != null && collider.m_bvh.IsAvailable)
        {
            triangles = collider.m_bvh.Indices;
        }
        else
        {
            triangles = collider.Indices;
        }

        // Get source data from cache or from mesh itself if cache was released
        Vector3[] vertices = collider.Vertices;
        // If the caches were released, these getters copy the arrays from the mesh again.
        Vector3[] normals = collider.Normals;
        Vector2[] uv = collider.Uv;
        Vector2[] uv2 = collider.Uv2;

        // Shorten variables for clearer code
        int index0 = triangles[hitInfo.triangleIndex];
        // The triangle's three indices sit at the offset and the next two positions. For example,
        // the third triangle has offset 6 and reads entries 6, 7 and 8.
        int index1 = triangles[hitInfo.triangleIndex + 1];
        int index2 = triangles[hitInfo.triangleIndex + 2];

        // Compute the point in world space, based on barycentric coords
        if (vertices != null && vertices.Length > 0)
        {
            // Weights are applied in local space, and only the result is moved to world space. For
            // example, weights (0.5, 0.5, 0) give the midpoint of the edge from vertex 0 to vertex
            // 1.
            hitInfo.point = hitInfo.barycentricCoords.x * vertices[index0] + hitInfo.barycentricCoords.y * vertices[index1] + hitInfo.barycentricCoords.z * vertices[index2];
            hitInfo.point = collider.m_transform.TransformPoint(hitInfo.point);
        }

        // The face normal is built from the triangle's edges. The normals array only decides
        // whether a normal is produced.
        if (normals != null && normals.Length > 0)
        {
            // Compute the normal in world space. Scale must be taken into consideration.
            hitInfo.normal = Vector3.Cross(vertices[index1] - vertices[index0], vertices[index2] - vertices[index0]);
            Vector3 lossyScale = hitInfo.transform.lossyScale;
            // Under uniform scale a plain direction transform keeps the normal perpendicular to
            // the surface.
            if (Mathf.Approximately(lossyScale.x, lossyScale.y) && Mathf.Approximately(lossyScale.y, lossyScale.z))
            {
                hitInfo.normal = collider.m_transform.TransformDirection(hitInfo.normal);
            }
            else
            {
                Matrix4x4 transform = collider.m_transform.localToWorldMatrix;
                // Non-uniform scale needs the inverse transpose. For example, with x scaled by 2,
                // a surface along (1,1) becomes (2,1). Its normal (1,-1) must map to (0.5,-1),
                // which is perpendicular; scaling it directly would give (2,-1), which is not. The
                // implicit Vector4 has w set to 0, so translation drops out.
                hitInfo.normal = transform.inverse.transpose * hitInfo.normal;
            }
            // The cross product's length is twice the triangle's area and scale changes it
            // further, so the normal is normalized.
            hitInfo.normal.Normalize();
        }

        if (uv != null && uv.Length > 0)
        {
            // Compute the corresponding texture coordinates.
            hitInfo.textureCoord = hitInfo.barycentricCoords.x * uv[index0] + hitInfo.barycentricCoords.y * uv[index1] + hitInfo.barycentricCoords.z * uv[index2];
        }

        if (uv2 != null && uv2.Length > 0)
        {
            // Compute the corresponding texture coordinates.
            hitInfo.textureCoord2 = hitInfo.barycentricCoords.x * uv2[index0] + hitInfo.barycentricCoords.y * uv2[index1] + hitInfo.barycentricCoords.z * uv2[index2];
        }

        // Caches are dropped after every hit, so the next linear cast copies the mesh arrays
        // again.
        collider.ReleaseTempData();
    }

    /// <summary>
    /// Forces a BVH build when called.
    /// </summary>
    public override void UpdateBounds()
    {
        // Without a BVH there is nothing to rebuild, and this call does nothing.
        if (m_bvh != null)
        {
            m_bvh.RequestBuild();
        }
    }
}
