/*
 * Finds, for a picked triangle of a CustomMeshCollider, every triangle that lies in the same plane
 * and faces the same way, and reduces their edges to the outline of that flat region. Results are
 * cached per collider in a MeshSnapInfo. GetTriangleGroupEdges and GetTriangleGroupTriangles read
 * the cache and, on a miss, run FindCoplanarTriangles, which scans all triangles and passes their
 * edges through AddUniqueEdge. InvalidateMeshColliderData empties a collider's cache so the next
 * query rebuilds it. Awake must run first, since it creates the cache dictionary, the highlight
 * mesh and the static instance that GetInstance returns.
 */
using System.Collections.Generic;
using LORREDOR.Utils;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Managers/Snap manager")]
public class SnapManager : MonoBehaviour
{
    public bool m_enableSnap = true;

    public float m_pixelSnapThresholdOnEdges = 5;

    public float m_pixelSnapThresholdOnChildren = 7;

    public Color m_pickedSurfaceEdgesColor = Color.red;

    public Color m_snappedEdgesColor       = Color.yellow;

    public bool IsSnapEnabled
    {
        get { return m_enableSnap; }
        set { m_enableSnap = value; }
    }

    //---------------------------------------------------------

    private Dictionary< CustomMeshCollider, MeshSnapInfo > m_meshSnapInfos;

    private SnapHighlightMesh m_snapHighlightMesh       = null;
    private static SnapManager m_instance               = null;


    //---------------------------------------------------------
    //---------------------------------------------------------

    public static SnapManager GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// Enables the renderer and returns the same shared SnapHighlightMesh on every call;
    /// ReleaseSnapHighlightMesh empties that mesh and hides it again.
    /// </summary>
    public SnapHighlightMesh UseSnapHighlightMesh()
    {
        m_snapHighlightMesh.meshRenderer.enabled = true;
        return m_snapHighlightMesh;
    }

    public void ReleaseSnapHighlightMesh()
    {
        m_snapHighlightMesh.mesh.Clear();
        m_snapHighlightMesh.meshRenderer.enabled = false;
    }

    //---------------------------------------------------------
    //---------------------------------------------------------

    public void Awake()
    {
        // A second SnapManager removes only this component, not its GameObject, and returns before
        // creating any state.
        if(m_instance != null)
        {
            Logger.LogError("Snap manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        Logger.Log("Snap manager initialized\n", Logger.DebugMask.Rendering);
        
        m_meshSnapInfos = new Dictionary<CustomMeshCollider, MeshSnapInfo>();
        m_snapHighlightMesh = new SnapHighlightMesh();
    }

    //---------------------------------------------------------

    private Edge AddUniqueEdge(Edge edge, List<Edge> edgesList)
    {
        // Edges only interact when their directions are parallel or opposite: the absolute dot
        // product must exceed 1 - dotEpsilon, otherwise the loop moves on.
        float maxAngle = 1.0f - MathUtils.dotEpsilon;
        Vector3 edgeDir = (edge.v2 - edge.v1).normalized;

        for(int i = 0; i < edgesList.Count; i++)
        {
            Edge listEdge = edgesList[i];
            Vector3 listEdgeDir = (listEdge.v2 - listEdge.v1).normalized;

            if(Mathf.Abs(Vector3.Dot(edgeDir, listEdgeDir)) <= maxAngle)
                continue;

            // Bit 3 is v1 on list.v1, bit 2 is v1 on list.v2, bit 1 is v2 on list.v1, and bit 0 is
            // v2 on list.v2. Endpoints must lie within Mathf.Epsilon, the smallest positive float,
            // so in practice they must be equal.
            uint match = (uint) ( ( (edge.v1 - listEdge.v1).magnitude < Mathf.Epsilon ? 1 : 0) << 3
                                | ((edge.v1 - listEdge.v2).magnitude < Mathf.Epsilon ? 1 : 0) << 2
                                | ((edge.v2 - listEdge.v1).magnitude < Mathf.Epsilon ? 1 : 0) << 1
                                | ((edge.v2 - listEdge.v2).magnitude < Mathf.Epsilon ? 1 : 0) );
        
            // If the two edge are patching : abort !
            if(match == 0b1001 || match == 0b0110)
            {
                // 0b1001 and 0b0110 mean the same segment in either direction, that is, an edge
                // shared by two triangles of the group. It is interior, so both copies go. Remove
                // drops this exact instance, because Edge does not implement IEquatable and List
                // compares by reference.
                edgesList.Remove(listEdge);
                return null;
            }
            else if(match == 0b1000)
            {
                // With one shared endpoint on parallel edges, the shared end of listEdge is
                // replaced by the far end of edge, in place. Example: list (0,0,0)-(1,0,0) and
                // edge (0,0,0)-(-1,0,0) give 0b1000, and the list entry becomes (-1,0,0)-(1,0,0).
                listEdge.v1 = edge.v2;
                listEdge.vertexId1 = edge.vertexId2;
                return listEdge;
            }
            else if(match == 0b0100)
            {
                listEdge.v2 = edge.v2;
                listEdge.vertexId2 = edge.vertexId2;
                return listEdge;
            }
            else if(match == 0b0010)
            {
                listEdge.v1 = edge.v1;
                listEdge.vertexId1 = edge.vertexId1;
                return listEdge;
            }
            else if (match == 0b0001)
            {
                listEdge.v2 = edge.v1;
                listEdge.vertexId2 = edge.vertexId1;
                return listEdge;
            }
        }

        // No parallel stored edge touched it, so it is kept as a new outline segment.
        edgesList.Add(edge);        
        return edge;
    }

    //---------------------------------------------------------

    private MeshSnapInfo FindCoplanarTriangles(CustomMeshCollider meshCollider, int triangleIndex, MeshSnapInfo meshSnapInfo)
    {
        // Indices holds three entries per triangle; triangleIndex is the offset of a triangle's
        // first index, so triangle k is passed as 3k.
        var t = meshCollider.Indices;
        int triangleCount = t.Length / 3;
        var v = meshCollider.Vertices;
        meshCollider.ReleaseTempData();

        TriangleData triangleData = new TriangleData();
        triangleData.ComputeData(v, t, triangleIndex);
        
        Vector3 normal = Vector3.zero;
        Vector3 barycenter = Vector3.zero;

        // When data already exists, a triangle on the plane of a stored group builds nothing and
        // the info is returned unchanged.
        if(meshSnapInfo != null)
        {
            for(int i = 0; i < meshSnapInfo.m_groupsNormals.Count; i++)
            {
                normal       = meshSnapInfo.m_groupsNormals[i];
                barycenter   = meshSnapInfo.m_groupsBarycenters[i];

                // The dot product with the unit normal gives the barycenter's distance from the
                // group plane. A distance under 0.001 units plus a normal difference under 2
                // degrees counts as the same plane, so opposite-facing triangles, near 180
                // degrees, never match.
                if(Mathf.Abs(Vector3.Dot(triangleData.barycenter - barycenter, normal)) < 0.001f && Mathf.Abs(Vector3.Angle(normal, triangleData.normal)) < 2.0f)
                    return meshSnapInfo;
            }
        }
        else
        {
            // On a first query the new info is registered for this collider before the scan fills
            // it.
            meshSnapInfo = new MeshSnapInfo();
            m_meshSnapInfos.Add(meshCollider, meshSnapInfo);
        }

        List<Edge> processedEdges = new List<Edge>();
        meshSnapInfo.m_groupsEdges.Add(processedEdges);

        List<int> processedIndexes = new List<int>();
        meshSnapInfo.m_groupsTriangles.Add(processedIndexes);




        // The picked triangle defines the group's plane.
        normal     = triangleData.normal;
        barycenter = triangleData.barycenter;
        // Groups are appended to four parallel lists (edges, triangles, normals, barycenters), so
        // this index addresses the new group in all of them.
        int groupInfoIndex = meshSnapInfo.m_groupsEdges.Count - 1;

        meshSnapInfo.m_groupsNormals.Add(normal);
        meshSnapInfo.m_groupsBarycenters.Add(barycenter);

        for(int i = 0; i < triangleCount; i++)
        {
            int triId = i * 3;
            triangleData.ComputeData(v, t, triId);

            // Triangles with a zero-area or NaN normal are skipped, including the picked one.
            if (!triangleData.IsNormalValid)
                continue;

            if (Mathf.Abs(Vector3.Dot(triangleData.barycenter - barycenter, normal)) < 0.001f && Mathf.Abs(Vector3.Angle(normal, triangleData.normal)) < 2.0f)
            {
                // Edges shared by two group triangles cancel and touching collinear edges merge,
                // so the list ends up as the region's outline.
                for (int j = 0; j < 3; j++) // pour chaque edge du triangle
                    AddUniqueEdge(triangleData.edges[j], processedEdges);
                
                // A triangle that is already mapped keeps its first group, though this group's
                // triangle list still records it.
                if(!meshSnapInfo.m_trianglesGroups.ContainsKey(triId))
                    meshSnapInfo.m_trianglesGroups.Add(triId, groupInfoIndex);

                processedIndexes.Add(triId);
            }
        }

        return meshSnapInfo;
    }

    //---------------------------------------------------------

    public void InvalidateMeshColliderData(CustomMeshCollider meshCollider)
    {
        // Clears the cached groups but keeps the dictionary entry, so the next query on this
        // collider rebuilds through FindCoplanarTriangles.
        MeshSnapInfo meshSnapInfo = null;
        if (m_meshSnapInfos.TryGetValue(meshCollider, out meshSnapInfo))
            meshSnapInfo.Clear();
    }

    public List<Edge> GetTriangleGroupEdges(CustomMeshCollider meshCollider, int triangleIndex)
    {
        MeshSnapInfo meshSnapInfo = null;
        if (meshCollider != null)
        {
            List<Edge> edges = null;
            if (m_meshSnapInfos.TryGetValue(meshCollider, out meshSnapInfo))
            {
                // This is the cached list, not a copy, so changes made to it alter the cache.
                edges = meshSnapInfo.GetTriangleGroupEdges(triangleIndex);

                if (edges != null)
                    return edges;

                // Builds the group and then looks again. The second lookup still yields null if
                // the scan did not map triangleIndex, for example when that triangle is degenerate
                // or the offset is not a multiple of 3.
                FindCoplanarTriangles(meshCollider, triangleIndex, meshSnapInfo);
            }
            else
            {
                meshSnapInfo = FindCoplanarTriangles(meshCollider, triangleIndex, null);
            }

            return meshSnapInfo.GetTriangleGroupEdges(triangleIndex);
        }

        Logger.LogError("Mesh is undefined!\n");
        return null;
    }

    /// <summary>
    /// Follows the same cache-then-build flow as GetTriangleGroupEdges, but returns the index
    /// offsets of the group's triangles instead of its outline.
    /// </summary>
    public List<int> GetTriangleGroupTriangles(CustomMeshCollider meshCollider, int triangleIndex)
    {
        MeshSnapInfo meshSnapInfo = null;
        if (meshCollider != null)
        {
            List<int> triangles = null;
            if (m_meshSnapInfos.TryGetValue(meshCollider, out meshSnapInfo))
            {
                triangles = meshSnapInfo.GetTriangleGroupTriangles(triangleIndex);

                if (triangles != null)
                    return triangles;

                FindCoplanarTriangles(meshCollider, triangleIndex, meshSnapInfo);
            }
            else
            {
                meshSnapInfo = FindCoplanarTriangles(meshCollider, triangleIndex, null);
            }

            return meshSnapInfo.GetTriangleGroupTriangles(triangleIndex);
        }

        Logger.LogError("Mesh is undefined!\n");
        return null;
    }

    //---------------------------------------------------------
    //---------------------------------------------------------
    //---------------------------------------------------------
    //---------------------------------------------------------

    public class SnapHighlightMesh
    {
        public MeshRenderer meshRenderer;
        public Mesh mesh;

        public SnapHighlightMesh()
        {
            // Creates a root-level GameObject, so its local pose is its world pose, with a
            // renderer and a filter sharing one initially empty mesh.
            Transform child = new GameObject("snapHighlight").transform;
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;

            meshRenderer = child.gameObject.AddComponent<MeshRenderer>();
            MeshFilter meshFilter = child.gameObject.AddComponent<MeshFilter>();

            mesh = new Mesh();
            meshFilter.sharedMesh = mesh;
            // GraphicsManager.GetInstance() must return an instance when SnapManager.Awake builds
            // this object. The overlay is tinted red at 10% alpha.
            Material material = new Material(GraphicsManager.GetInstance().m_selfIllumOverlayShader);
            material.color = new Color(1.0f, 0.0f, 0.0f, 0.1f);
            meshRenderer.sharedMaterial = material;
        }
    }

    //---------------------------------------------------------

    public class Edge
    {
        public Vector3 v1, v2;
        public int vertexId1, vertexId2;

        public Edge(Vector3 v1, Vector3 v2, int vertexId1, int vertexId2)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.vertexId1 = vertexId1;
            this.vertexId2 = vertexId2;
        }
        
        /// <summary>
        /// An overload, not an override: two edges match when their vertex ids or their positions
        /// agree, in either direction.
        /// </summary>
        public bool Equals(Edge edge)
        {
            if(!(vertexId1 == edge.vertexId1 && vertexId2 == edge.vertexId2)
            && !(vertexId1 == edge.vertexId2 && vertexId2 == edge.vertexId1)
            && !((v1 - edge.v1).magnitude < Mathf.Epsilon && (v2 - edge.v2).magnitude < Mathf.Epsilon)
            && !((v1 - edge.v2).magnitude < Mathf.Epsilon && (v2 - edge.v1).magnitude < Mathf.Epsilon))
                return false;

            return true;
        }
    }

    //---------------------------------------------------------
    
    public class MeshSnapInfo
    {
        /// <summary>
        /// Indexed by group; entry i of each of these four lists describes the same group.
        /// </summary>
        public List<Vector3>          m_groupsBarycenters;
        public List<Vector3>          m_groupsNormals;

        public List<List<Edge>>       m_groupsEdges;
        public List<List<int>>        m_groupsTriangles;

        /// <summary>
        /// Keys are index offsets (3k for triangle k).
        /// </summary>
        public Dictionary<int, int>   m_trianglesGroups; // triangle Index, Group index

        public MeshSnapInfo()
        {
            m_groupsBarycenters = new List<Vector3>();
            m_groupsNormals = new List<Vector3>();

            m_groupsEdges = new List<List<Edge>>();
            m_groupsTriangles = new List<List<int>>();

            m_trianglesGroups = new Dictionary<int, int>();
        }

        public List<Edge> GetTriangleGroupEdges(int triangleIndex)
        {
            int groupIndex = 0;
            // Null means the triangle has no group yet, which callers treat as a cache miss.
            if (m_trianglesGroups.TryGetValue(triangleIndex, out groupIndex))
                return m_groupsEdges[groupIndex];

            return null;
        }

        public List<int> GetTriangleGroupTriangles(int triangleIndex)
        {
            int groupIndex = 0;
            if (m_trianglesGroups.TryGetValue(triangleIndex, out groupIndex))
                return m_groupsTriangles[groupIndex];

            return null;
        }

        public void Clear()
        {
            m_groupsBarycenters.Clear();
            m_groupsNormals.Clear();
            m_groupsEdges.Clear();
            m_groupsTriangles.Clear();
            m_trianglesGroups.Clear();
        }
    }

    //---------------------------------------------------------
    //---------------------------------------------------------
    //---------------------------------------------------------

    private class TriangleData
    {
        public int index;
        public int[] vertexIds;
        public Vector3[] v;
        public Edge[] edges;
        public Vector3 normal;
        public Vector3 barycenter;

        private bool m_isNormalValid = false;
        public bool IsNormalValid { get { return m_isNormalValid; } }

        public void ComputeData(Vector3[] vertices, int[] triangles, int triangleIndex)
        {
            index = triangleIndex;

            // Every array is reallocated on each call, so Edge objects already stored by
            // AddUniqueEdge are not overwritten by the next triangle.
            vertexIds = new int[3];
            vertexIds[0] = triangles[triangleIndex];
            vertexIds[1] = triangles[triangleIndex + 1];
            vertexIds[2] = triangles[triangleIndex + 2];

            v = new Vector3[3];
            v[0] = vertices[vertexIds[0]];
            v[1] = vertices[vertexIds[1]];
            v[2] = vertices[vertexIds[2]];

            barycenter = (v[0] + v[1] + v[2]) / 3.0f;

            m_isNormalValid = true;
            // The normal's sign follows the winding of the three indices. A zero-area triangle
            // gives a zero cross product, which normalizes to zero and is flagged invalid below.
            normal = Vector3.Cross(v[1] - v[0], v[2] - v[0]).normalized;

            if (MiscUtils.IsNaN(normal) || (Mathf.Abs(normal.x) < Mathf.Epsilon && Mathf.Abs(normal.y) < Mathf.Epsilon && Mathf.Abs(normal.z) < Mathf.Epsilon))
                m_isNormalValid = false;

            edges = new Edge[3];
            // These edges do not follow the winding order, which does not matter because
            // AddUniqueEdge matches either direction.
            edges[0] = new Edge(v[0], v[1], vertexIds[0], vertexIds[1]);
            edges[1] = new Edge(v[0], v[2], vertexIds[0], vertexIds[2]);
            edges[2] = new Edge(v[1], v[2], vertexIds[1], vertexIds[2]);
        }
    }
}
