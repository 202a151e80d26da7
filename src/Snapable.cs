/*
 * Snaps a node being moved, the effector, against the receiving node that carries this component.
 * It snaps either onto edges of the mesh triangle group under the mouse or onto the footprint
 * outlines of the receiver's other children, then draws highlights for the result. TrySnap is the
 * per-move entry: it borrows a shared highlight mesh from SnapManager, runs the edge snap and then
 * the children snap, both of which move the effector directly, and draws. EndSnap hands the mesh
 * back. Manager and camera references are static and shared by all instances, so Start must have
 * run before any snapping.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/Snapable")]
/// <summary>
/// Handle snaping behaviour for Nodes which can receive snaping (ie. Slabside Swinging bodies)
/// </summary>
public class Snapable : NodeReferrer
{
    /// <summary>
    /// When set, TrySnap switches on snapping debug logging for the length of one call. If that
    /// logging was already on, the flag is cleared instead, so this component never switches off
    /// logging it did not switch on.
    /// </summary>
    public bool m_enableDebug = false;
    /// <summary>
    /// Only receivers react in TrySnap. With false, a call does nothing beyond the debug toggling.
    /// </summary>
    public bool m_isReceiver = true;

    /// <summary>
    /// Looked up in Start. While it is null, highlighting, edge snapping and TrySnapThick all
    /// return early.
    /// </summary>
    private CustomMeshCollider m_meshCollider = null;
    private Transform m_transform = null;

    /// <summary>
    /// World-space outlines of the effector sides that the last edge snap aligned: segment 0 is the
    /// side pressed against the edge and segment 1 is the side lined up with an edge end. Each is
    /// null when that stage did not snap, and DrawHighLights draws whichever are set.
    /// </summary>
    private MathUtils.Segment3 m_snapSegment0;
    private MathUtils.Segment3 m_snapSegment1;

    /// <summary>
    /// Borrowed from SnapManager on every TrySnap and released by EndSnap. DrawHighLights writes
    /// into its mesh, so it has to be borrowed before that call.
    /// </summary>
    private SnapManager.SnapHighlightMesh m_snapHighlightMesh;

    /// <summary>
    /// Filled lazily by the first Start of any instance and never reassigned afterwards, so the
    /// camera stays the one that was the main camera at that moment.
    /// </summary>
    private static GraphicsManager m_graphicsManager = null;
    private static ManipulationsManager m_manipulationManager = null;
    private static SnapManager m_snapManager = null;
    private static Camera m_camera = null;


    public void Awake()
    {
        m_transform = base.transform;
    }

    /// <summary>
    /// The base Start runs first, then each shared reference is fetched only if no earlier instance
    /// has already set it.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (m_graphicsManager == null)
            m_graphicsManager = GraphicsManager.GetInstance();
        if (m_manipulationManager == null)
            m_manipulationManager = ManipulationsManager.GetInstance();
        if (m_snapManager == null)
            m_snapManager = SnapManager.GetInstance();
        if (m_camera == null)
            m_camera = CameraController.Main.Camera;

        m_meshCollider = GetComponent<CustomMeshCollider>();
    }

    /// <summary>
    /// Draws the hovered triangle group's edges as lines, rebuilds the borrowed highlight mesh from
    /// that group's triangles, and then draws any snapped outlines. Group lookups use this object's
    /// collider together with the hovered triangle index.
    /// </summary>
    public void DrawHighLights()
    {
        if (m_meshCollider == null)
            return;

        PickInfo pickInfo = m_manipulationManager.GetMouseHoverPickInfo();
        if (pickInfo.pickable != null)
        {
            if (m_meshCollider != null)
            {
                // Edge endpoints are local vertices, so they are taken to world space through the
                // hovered pick's snapable transform.
                Transform snapableTranform = pickInfo.snapable.transform;

                List<SnapManager.Edge> toDraw = m_snapManager.GetTriangleGroupEdges(m_meshCollider, pickInfo.triangleIndex);
                if (toDraw != null && toDraw.Count > 0)
                {
                    for (int i = 0; i < toDraw.Count; i++)
                    {
                        SnapManager.Edge edge = toDraw[i];

                        Vector3 p0 = snapableTranform.TransformPoint(edge.v1);
                        Vector3 p1 = snapableTranform.TransformPoint(edge.v2);


                        m_graphicsManager.DrawLine(p0, p1, m_snapManager.m_pickedSurfaceEdgesColor, true);
                    }
                }

                // Each entry is read as an offset into mesh.triangles, the first of three
                // consecutive vertex indices for one triangle.
                List<int> trianlges = m_snapManager.GetTriangleGroupTriangles(m_meshCollider, pickInfo.triangleIndex);
                if (trianlges != null && trianlges.Count > 0)
                {
                    // Clearing first stops the old triangle indices from pointing past a new
                    // vertex array that may be shorter.
                    m_snapHighlightMesh.mesh.Clear();

                    Mesh mesh = m_meshCollider.Mesh;
                    int[] meshTriangles = mesh.triangles;
                    Vector3[] meshVertices = mesh.vertices;

                    // Vertices are not shared: triangle i gets its own copies at 3i to 3i+2, so
                    // the index array is simply 0 to 3n-1. For example, two group triangles give
                    // six world-space vertices and indices 0 to 5.
                    int[] triangles = new int[trianlges.Count * 3];
                    Vector3[] vertices = new Vector3[trianlges.Count * 3];

                    for (int i = 0; i < trianlges.Count; i++)
                    {
                        triangles[3 * i] = 3 * i;
                        triangles[3 * i + 1] = 3 * i + 1;
                        triangles[3 * i + 2] = 3 * i + 2;

                        int currentIndex = trianlges[i];

                        vertices[3 * i] = m_transform.TransformPoint(meshVertices[meshTriangles[currentIndex]]);
                        vertices[3 * i + 1] = m_transform.TransformPoint(meshVertices[meshTriangles[currentIndex + 1]]);
                        vertices[3 * i + 2] = m_transform.TransformPoint(meshVertices[meshTriangles[currentIndex + 2]]);
                    }

                    m_snapHighlightMesh.mesh.vertices = vertices;
                    m_snapHighlightMesh.mesh.triangles = triangles;
                    m_snapHighlightMesh.mesh.RecalculateBounds();
                }

            }

            if (m_snapSegment0 != null)
                m_graphicsManager.DrawLine(m_snapSegment0.P0, m_snapSegment0.P1, m_snapManager.m_snappedEdgesColor, true);
            if (m_snapSegment1 != null)
                m_graphicsManager.DrawLine(m_snapSegment1.P0, m_snapSegment1.P1, m_snapManager.m_snappedEdgesColor, true);
        }
    }

    /// <summary>
    /// Runs one snap pass for the effector. The edge snap goes first and the children snap second,
    /// so the second sees the position the first left behind. Highlights are drawn last.
    /// </summary>
    public void TrySnap(Node effector)
    {
        if (m_enableDebug)
        {
            Logger.Log("Try snap\n", this);
            if (!Logger.IsDebugEnabledFor(Logger.DebugMask.SNAPPING))
                Logger.EnableDebug(Logger.DebugMask.SNAPPING);
            else
                m_enableDebug = false;
        }

        if (m_snapManager.IsSnapEnabled && m_isReceiver)
        {
            m_snapHighlightMesh = m_snapManager.UseSnapHighlightMesh();

            TrySnapOnEdges(effector);
            TrySnapOnChildren(effector);

            DrawHighLights();
        }

        // The flag is still set only if this call switched the logging on, so only that case is
        // undone here.
        if(m_enableDebug)
        {
            Logger.DisableDebug(Logger.DebugMask.SNAPPING);
        }
    }
    public void EndSnap()
    {
        m_snapManager.ReleaseSnapHighlightMesh();
    }

    /// <summary>
    /// this function computes the distance in Screen space between two 3D points. It will cause problems if the points overlap on the same VertexId
    /// but we suppose that this case can be ignored
    /// </summary>
    /// <param name="p1">first location in world space</param>
    /// <param name="p2">second point in world space</param>
    /// <returns>the 2D distance between the two worldpoints in the direction of the Z vector of the camera</returns>
    private float SqrDistanceInCameraView(Vector3 p1, Vector3 p2)
    {
        p1 = m_camera.WorldToScreenPoint(p1);
        p2 = m_camera.WorldToScreenPoint(p2);
        Logger.Log("p1 : " + p1.ToString() + "\n");
        // Dropping z discards depth, leaving a squared pixel distance on screen. For example,
        // screen points (100, 50) and (103, 54) give 9 + 16 = 25.
        p1.z = p2.z = 0;

        return (p1 - p2).sqrMagnitude;
    }

    /// <summary>
    /// This function finds the closest Edgevertices to a snapping point
    /// </summary>
    /// <param name="hitPoint">the point on which the snapping will be done</param>
    /// <param name="triangleIndex">indicates the group to snap on</param>
    /// <param name="snapPoint">returns the point on which you should snap</param>
    /// <param name="vertexId1">returns the vertexId of the first vertice to snap at</param>
    /// <param name="vertexId2">returns the second vertice to snap at</param>
    public bool TrySnapThick(Vector3 hitPoint, int triangleIndex, out Vector3 snapPoint, out int vertexId1, out int vertexId2)
    {
        // init data
        snapPoint = hitPoint;
        // Both ids stay -1 when nothing snaps. One id set means a snap onto that vertex; two ids
        // mean the point lies on the edge between them.
        vertexId1 = -1;
        vertexId2 = -1;

        if (m_meshCollider == null)
            return false;

        List<SnapManager.Edge> edges = m_snapManager.GetTriangleGroupEdges(m_meshCollider, triangleIndex);
        if (edges != null && edges.Count > 0)
        {
            // All closeness tests below are made on screen in pixels, with depth removed.
            Vector3 screenHitPoint = m_camera.WorldToScreenPoint(hitPoint);
            screenHitPoint.z = 0;

            // variables needed to project points on camera plane
            Vector3 cameraPosition = m_camera.transform.position;
            Vector3 cameraUp = m_camera.transform.up;

            SnapManager.Edge closestEdge = null;
            Vector3 closestProjectedPoint = Vector3.zero;
            Vector3 closestWorldPoint = Vector3.zero;
            float distanceWorld = 0;
            float closestSquareDist = Mathf.Infinity;

            // editedEdges keeps the best edge in world space and closestEditEdge the same edge on
            // screen. closestWorldPoint holds the closest point on that screen segment, in pixels.
            MathUtils.Segment3 editedEdges = null;
            MathUtils.Segment3 closestEditEdge = null;


            for (int i = 0; i < edges.Count; i++)
            {
                SnapManager.Edge edge = edges[i];

                // convert to segment
                MathUtils.Segment3 segment = new MathUtils.Segment3(m_transform.TransformPoint(edge.v1), m_transform.TransformPoint(edge.v2));

                // project on camera screen with no depth
                Vector3 spP0 = m_camera.WorldToScreenPoint(segment.P0);
                Vector3 spP1 = m_camera.WorldToScreenPoint(segment.P1);
                // Screen depths are kept so that a world point can be rebuilt from the 2D closest
                // point.
                float depth0 = spP0.z;
                float depth1 = spP1.z;
                spP0.z = 0;
                spP1.z = 0;

                MathUtils.Segment3 screenProjEdge = new MathUtils.Segment3(spP0, spP1);

                Vector3 closestPoint3;
                MathUtils.GetPoint3ClosestPointOnSegment3(screenHitPoint, screenProjEdge, out closestPoint3);

                float distSqr = (closestPoint3 - screenHitPoint).sqrMagnitude;

                // keep the closest point
                if (distSqr < closestSquareDist)
                {
                    closestEdge = edge;
                    closestSquareDist = distSqr;
                    // The fraction along the screen segment is the distance from its start divided
                    // by its full length, twice extent. For example, a 200 px edge with its
                    // closest point 50 px from spP0 gives 0.25, so the depth becomes depth0 + 0.25
                    // × (depth1 − depth0).
                    float param = (closestPoint3 - spP0).magnitude / (2 * screenProjEdge.extent);

                    // get depth
                    distanceWorld = Mathf.Lerp(depth0, depth1, param);
                    closestProjectedPoint = m_camera.ScreenToWorldPoint(new Vector3(closestPoint3.x, closestPoint3.y, distanceWorld));

                    // ray of the camera, to project point on eges
                    MathUtils.Line3 lineOfSight = new MathUtils.Line3(cameraPosition, closestProjectedPoint);
                    // plane of the edge in x, y, z
                    MathUtils.Plane3 plane = new MathUtils.Plane3(Vector3.Cross(segment.P0 - segment.P1, cameraUp).normalized, segment.P0);
                    Vector3 worldProjPoint = Vector3.zero;
                    if (MathUtils.GetLine3Plane3Intersection(lineOfSight, plane, out worldProjPoint))
                    {
                        // project our point on the plane of edge
                        closestProjectedPoint = worldProjPoint;
                    }

                    closestWorldPoint = closestPoint3;
                    closestEditEdge = screenProjEdge;
                    editedEdges = segment;
                }
            }

            // square distance is higher than a normal distance
            float squareDistWorldSpace = m_manipulationManager.m_thickPickingSnapPixelThreshold * m_manipulationManager.m_thickPickingSnapPixelThreshold;
            // if it is closer to a edgepoint than the worldthreshold of the vertices of this
            if ((screenHitPoint - closestWorldPoint).sqrMagnitude < squareDistWorldSpace)
            {
                // if it is close to the first vertice, we snap on it
                if ((closestWorldPoint - closestEditEdge.P0).sqrMagnitude < squareDistWorldSpace)
                {
                    closestProjectedPoint = editedEdges.P0;
                    vertexId1 = closestEdge.vertexId1;
                }
                else if ((closestWorldPoint - closestEditEdge.P1).sqrMagnitude < squareDistWorldSpace)
                {
                    closestProjectedPoint = editedEdges.P1;
                    vertexId1 = closestEdge.vertexId2;
                }
                else
                {
                    vertexId1 = closestEdge.vertexId1;
                    vertexId2 = closestEdge.vertexId2;

                }

                // we snap on this point
                snapPoint = closestProjectedPoint;

                // Red markers show a successful snap, and blue markers below show a miss.
                DrawUtils.Draw2DPoint(closestProjectedPoint, Color.red, 2 * m_manipulationManager.m_thickPickingSnapWorldThreshold);
                DrawUtils.Draw2DCircle(hitPoint, m_manipulationManager.m_thickPickingSnapWorldThreshold, 32, Color.red);
                DrawUtils.DrawLine(editedEdges.P0, editedEdges.P1, Color.green);

                return true;
            }
            else
            {
                DebugUtils.Draw2DPoint(closestProjectedPoint, Color.blue, 2 * m_manipulationManager.m_thickPickingSnapWorldThreshold);
                DrawUtils.Draw2DCircle(hitPoint, m_manipulationManager.m_thickPickingSnapWorldThreshold, 32, Color.blue);
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Lines up the effector's footprint with the footprints of sibling children that sit at the
    /// same height with a matching orientation, then moves the effector by the resulting offset.
    /// With fewer than two children there is nothing else to compare with.
    /// </summary>
    private void TrySnapOnChildren(Node effector)
    {
        if (Node.ChildCount < 2)
            return;

        EffectorData effectorData = new EffectorData();
        effectorData.Initialize(effector);

        MathUtils.Segment3[] effectorBoundaries = new MathUtils.Segment3[4];

        Vector3 pointOnCloserFace = Vector3.zero;
        float closerFaceSqrDist = Mathf.Infinity;
        // Two best candidates are tracked. The face candidate comes from child sides that cross
        // the effector's front and back planes and is measured along effectorRight. The boundary
        // candidate comes from sides that cross the left and right planes and is measured along
        // effectorForward.
        bool pointOnCloserFaceIsOnLargestBoundary = false;

        Vector3 pointOnCloserBoundary = Vector3.zero;
        float closerBoundarySqrDist = Mathf.Infinity;
        bool pointIsOnLargestBoundary = false;

        List<Node> children = Node.Children;

        bool inGroup = effector.IsInGroup;
        List<NodeReference> groupNodes = null;
        if (inGroup)
            groupNodes = effector.GroupNodeRefs;


        List<Node> selectedNodes = m_manipulationManager.SelectedNodes;

        for (int i = 0; i < children.Count; i++)
        {
            Node child = children[i];
            // Don't compare with self or nodes that are effected.
            if (selectedNodes.Contains(child) || child == effector)
                continue;
            if (inGroup && child.IsInGroup && groupNodes.Contains(child.Reference))
                continue;

            // child info
            Vector3 childParentReferencial = child.GetAnchor();
            Vector3 childCenter = child.GetCenter();
            Vector3 childExtents = child.GetExtents();

            // Up directions must agree to within about 2.6 degrees, and the anchor heights to
            // within 0.005 along the effector's up.
            if (Vector3.Dot(child.Transform.up, effectorData.effectorUp) < 0.999f)
                continue;

            if (Mathf.Abs(Vector3.Dot(childParentReferencial - effectorData.effectorAnchorPosition, effectorData.effectorUp)) > 0.005f)
                continue;

            Vector3 childRight = child.Transform.right;

            // The yaw difference expressed in quarter turns has to be close to a whole number. For
            // example, 89.5° gives 0.994, which is accepted, while 85° gives 0.944 and is
            // rejected; the tolerance works out to about 0.9°.
            float dot = Vector3.Angle(effectorData.effectorRight, childRight) / 90;

            if (Mathf.Abs(dot - Mathf.Round(dot)) >= 0.01f)
                continue;

            Vector3 childForward = child.Transform.forward;
            Vector3 childUp = child.Transform.up;

            // remove height to center of box
            Vector3 childCenterOnTop = childCenter - Vector3.Dot(childCenter - childParentReferencial, childUp) * childUp;

            // copute boundaries of the bounding box
            effectorBoundaries[0] = new MathUtils.Segment3(
                childCenterOnTop - childExtents.x * childRight + childExtents.z * childForward,
                childCenterOnTop + childExtents.x * childRight + childExtents.z * childForward);
            effectorBoundaries[1] = new MathUtils.Segment3(
                childCenterOnTop + childExtents.x * childRight + childExtents.z * childForward,
                childCenterOnTop + childExtents.x * childRight - childExtents.z * childForward);
            effectorBoundaries[2] = new MathUtils.Segment3(
                childCenterOnTop + childExtents.x * childRight - childExtents.z * childForward,
                childCenterOnTop - childExtents.x * childRight - childExtents.z * childForward);
            effectorBoundaries[3] = new MathUtils.Segment3(
                childCenterOnTop - childExtents.x * childRight - childExtents.z * childForward,
                childCenterOnTop - childExtents.x * childRight + childExtents.z * childForward);

            for (int k = 0; k < effectorBoundaries.Length; k++)
            {
                MathUtils.Segment3 boundary = effectorBoundaries[k];
                MathUtils.Line3 boundaryLine = new MathUtils.Line3(boundary);

                DebugUtils.DrawLine(boundary.P0, boundary.P1, Color.magenta);

                // intersect with planes
                for (int j = 0; j < effectorData.planes.Length / 2; j++)
                {
                    Vector3 inters0 = Vector3.zero;
                    Vector3 inters1 = Vector3.zero;

                    MathUtils.Plane3 plane0 = effectorData.planes[2 * j];
                    MathUtils.Plane3 plane1 = effectorData.planes[2 * j + 1];

                    bool hasInters0 = MathUtils.GetLine3Plane3Intersection(boundaryLine, plane0, out inters0);
                    bool hasInters1 = MathUtils.GetLine3Plane3Intersection(boundaryLine, plane1, out inters1);

                    if (hasInters0 && hasInters1)
                    {
                        // Positions of the intersections along the side, measured from its middle;
                        // extent is the half-length.
                        float locInters0 = Vector3.Dot(inters0 - boundary.center, boundary.direction);
                        float locInters1 = Vector3.Dot(inters1 - boundary.center, boundary.direction);

                        bool isValidForStretch = true;

                        // Intersections beyond the side are clamped to its ends. When both fall
                        // past the same end, the side does not overlap the effector's span, so the
                        // candidate cannot be used for a single-axis snap; both are placed at the
                        // end on inters0's side.
                        if (Mathf.Abs(locInters0) > boundary.extent && Mathf.Abs(locInters1) > boundary.extent)
                        {
                            if (locInters0 * locInters1 > 0)
                            {
                                isValidForStretch = false;
                            }
                            inters0 = boundary.center + Mathf.Sign(locInters0) * boundary.extent * boundary.direction;
                            inters1 = inters0;
                        }
                        else if (Mathf.Abs(locInters0) > boundary.extent)
                        {
                            inters0 = boundary.center + Mathf.Sign(locInters0) * boundary.extent * boundary.direction;
                        }
                        else if (Mathf.Abs(locInters1) > boundary.extent)
                        {
                            inters1 = boundary.center + Mathf.Sign(locInters1) * boundary.extent * boundary.direction;
                        }


                        // narrow down intersections to closest in xz plane
                        Vector3 closestFaceProjPoint = Vector3.zero;
                        float squareDist = Mathf.Infinity;
                        // Keeps whichever intersection lies nearest to any footprint corner of the
                        // effector.
                        for (int l = 0; l < effectorData.points.Length; l++)
                        {
                            Vector3 currentPoint = effectorData.points[l];
                            DebugUtils.DrawPoint(currentPoint, Color.yellow, 0.02f);
                            float sqrMag = (inters0 - currentPoint).sqrMagnitude;
                            if (sqrMag < squareDist)
                            {
                                closestFaceProjPoint = inters0;
                                squareDist = sqrMag;
                            }
                            sqrMag = (inters1 - currentPoint).sqrMagnitude;
                            if (sqrMag < squareDist)
                            {
                                closestFaceProjPoint = inters1;
                                squareDist = sqrMag;
                            }
                        }
                        // need to make snapping possibility from face easier
                        if (j == 1)
                        {
                            DebugUtils.DrawPoint(inters0, Color.red, 0.05f);
                            DebugUtils.DrawPoint(inters1, Color.red, 0.05f);

                            if (squareDist < closerFaceSqrDist)
                            {
                                closerFaceSqrDist = squareDist;
                                pointOnCloserFace = closestFaceProjPoint;
                                pointOnCloserFaceIsOnLargestBoundary = isValidForStretch;
                            }
                        }
                        else
                        {
                            DebugUtils.DrawPoint(inters0, Color.blue, 0.05f);
                            DebugUtils.DrawPoint(inters1, Color.blue, 0.05f);

                            if (squareDist < closerBoundarySqrDist)
                            {
                                closerBoundarySqrDist = squareDist;
                                pointOnCloserBoundary = closestFaceProjPoint;
                                pointIsOnLargestBoundary = isValidForStretch;
                            }
                        }
                    }
                }
            }
        }

        // Pixel thresholds are turned into world distances at each candidate point.
        float closerFaceWorldThreshold = MiscUtils.WorldSnapThresholdAtPoint(pointOnCloserFace, pointOnCloserFace - effectorData.effectorCenterOnSurface, m_snapManager.m_pixelSnapThresholdOnChildren, m_camera);
        float closerBoundaryWorldThreshold = MiscUtils.WorldSnapThresholdAtPoint(pointOnCloserBoundary, pointOnCloserBoundary - effectorData.effectorCenterOnSurface, m_snapManager.m_pixelSnapThresholdOnChildren, m_camera);

        DebugUtils.DrawPoint(pointOnCloserFace, Color.red, 0.2f);
        DebugUtils.DrawPoint(pointOnCloserBoundary, Color.blue, 0.2f);
        DebugUtils.DrawLine(effectorData.effectorCenterOnSurface, effectorData.effectorCenterOnSurface + Vector3.Dot(pointOnCloserBoundary - effectorData.effectorCenterOnSurface, effectorData.effectorForward) * effectorData.effectorForward, Color.blue);
        DebugUtils.DrawLine(effectorData.effectorCenterOnSurface, effectorData.effectorCenterOnSurface + Vector3.Dot(pointOnCloserFace - effectorData.effectorCenterOnSurface, effectorData.effectorRight) * effectorData.effectorRight, Color.red);

        // Each gap is the candidate's offset along one effector axis minus the effector's
        // half-size on that axis. For example, with extents.x 0.5 and a face candidate 0.53 to the
        // right, the gap is 0.03, and a threshold of 0.05 shifts the effector 0.03 to the right so
        // its right face meets that side.
        float faceForwardBoundaryExcess = Vector3.Dot(pointOnCloserBoundary - effectorData.effectorCenterOnSurface, effectorData.effectorForward);
        float faceForwardBoundariesDist = Mathf.Abs(faceForwardBoundaryExcess) - effectorData.effectorExtents.z;
        float boundaryRightFaceExcess = Vector3.Dot(pointOnCloserFace - effectorData.effectorCenterOnSurface, effectorData.effectorRight);
        float boundaryRightFaceDist = Mathf.Abs(boundaryRightFaceExcess) - effectorData.effectorExtents.x;

        Vector3 projectedHitPoint = effectorData.effectorCenterOnSurface;

        // Both axes snap when both gaps are within their thresholds. A single axis snaps only when
        // its candidate overlapped the effector's span.
        if (Mathf.Abs(boundaryRightFaceDist) < closerFaceWorldThreshold && Mathf.Abs(faceForwardBoundariesDist) < closerBoundaryWorldThreshold)
        {
            projectedHitPoint += boundaryRightFaceDist * Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorRight;
            projectedHitPoint += faceForwardBoundariesDist * Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorForward;
            Vector3 tmp0 = projectedHitPoint;

            DrawUtils.DrawLine(tmp0 + Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorExtents.x * effectorData.effectorRight - 1.5f * effectorData.effectorExtents.z * effectorData.effectorForward,
            tmp0 + Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorExtents.x * effectorData.effectorRight + 1.5f * effectorData.effectorExtents.z * effectorData.effectorForward,
            m_snapManager.m_snappedEdgesColor);
            DrawUtils.DrawLine(tmp0 + 1.5f * effectorData.effectorExtents.x * effectorData.effectorRight + Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorExtents.z * effectorData.effectorForward,
                tmp0 - 1.5f * effectorData.effectorExtents.x * effectorData.effectorRight + Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorExtents.z * effectorData.effectorForward,
            m_snapManager.m_snappedEdgesColor);
        }
        else if (Mathf.Abs(boundaryRightFaceDist) < closerFaceWorldThreshold && pointOnCloserFaceIsOnLargestBoundary)
        {
            projectedHitPoint += boundaryRightFaceDist * Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorRight;

            Vector3 tmp0 = projectedHitPoint;

            DrawUtils.DrawLine(tmp0 + Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorExtents.x * effectorData.effectorRight - 1.5f * effectorData.effectorExtents.z * effectorData.effectorForward,
            tmp0 + Mathf.Sign(boundaryRightFaceExcess) * effectorData.effectorExtents.x * effectorData.effectorRight + 1.5f * effectorData.effectorExtents.z * effectorData.effectorForward,
            m_snapManager.m_snappedEdgesColor);
        }
        else if (Mathf.Abs(faceForwardBoundariesDist) < closerBoundaryWorldThreshold && pointIsOnLargestBoundary)
        {
            projectedHitPoint += faceForwardBoundariesDist * Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorForward;

            Vector3 tmp0 = projectedHitPoint;
            DrawUtils.DrawLine(tmp0 + 1.5f * effectorData.effectorExtents.x * effectorData.effectorRight + Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorExtents.z * effectorData.effectorForward,
            tmp0 - 1.5f * effectorData.effectorExtents.x * effectorData.effectorRight + Mathf.Sign(faceForwardBoundaryExcess) * effectorData.effectorExtents.z * effectorData.effectorForward,
            m_snapManager.m_snappedEdgesColor);
        }

        // Update location
        Vector3 newPosition = projectedHitPoint - (effectorData.effectorCenterOnSurface - effector.Transform.position);

        effector.Transform.position = newPosition;
    }

    /// <summary>
    /// Try and snap on edges
    /// </summary>
    /// <param name="effector">node affected by the translation</param>
    /// <returns>has affected Node been snapped ?</returns>
    private bool TrySnapOnEdges(Node effector)
    {
        if (m_meshCollider == null)
            return false;

        PickInfo pickInfo = m_manipulationManager.GetMouseHoverPickInfo();
        if (pickInfo.pickable == null)
            return false;

        List<SnapManager.Edge> edges = m_snapManager.GetTriangleGroupEdges(m_meshCollider, pickInfo.triangleIndex);
        if (edges == null || edges.Count == 0)
            return false;
        bool hasSnapped = false;

        m_snapSegment0 = null;
        m_snapSegment1 = null;

        Vector3 effectorRight = effector.Transform.right;
        Vector3 effectorForward = effector.Transform.forward;
        Vector3 effectorUp = effector.Transform.up;
        Vector3 effectorExtents = effector.GetExtents();

        // The footprint centre sits at the bottom of the box: the centre minus the half-height
        // along up. The four corners are built around it.
        Vector3 effectorAnchorPosition = effector.GetCenter() - effectorExtents.y * effectorUp;

        Vector3[] effectorPoints = new Vector3[4];
        effectorPoints[0] = effectorAnchorPosition + effectorExtents.x * effectorRight + effectorExtents.z * effectorForward;
        effectorPoints[1] = effectorAnchorPosition + effectorExtents.x * effectorRight - effectorExtents.z * effectorForward;
        effectorPoints[2] = effectorAnchorPosition - effectorExtents.x * effectorRight + effectorExtents.z * effectorForward;
        effectorPoints[3] = effectorAnchorPosition - effectorExtents.x * effectorRight - effectorExtents.z * effectorForward;


        Vector3 closestPoint = Vector3.zero;
        float closestSqrPointDist = Mathf.Infinity;
        MathUtils.Segment3 closestEdge = null;

        for (int i = 0; i < edges.Count; i++)
        {
            SnapManager.Edge edge = edges[i];

            MathUtils.Segment3 segment = new MathUtils.Segment3(m_transform.TransformPoint(edge.v1), m_transform.TransformPoint(edge.v2));

            for (int j = 0; j < 4; j++)
            {
                Vector3 point = effectorPoints[j];
                Vector3 closestPoint3;
                MathUtils.GetPoint3ClosestPointOnSegment3(point, segment, out closestPoint3);

                float sqrDist = (closestPoint3 - point).sqrMagnitude;
                if (sqrDist < closestSqrPointDist)
                {
                    closestSqrPointDist = sqrDist;
                    closestPoint = closestPoint3;
                    closestEdge = segment;
                }
                DebugUtils.DrawPoint(point, Color.yellow, 0.05f);
            }
        }

        DebugUtils.DrawLine(closestEdge.P0, closestEdge.P1, Color.magenta);
        DebugUtils.DrawPoint(closestPoint, Color.red, 0.05f);
        DebugUtils.DrawLine(effectorAnchorPosition, closestPoint, Color.yellow);


        // The edge normal is horizontal, perpendicular to both the edge and up, and is flipped so
        // it points from the footprint toward the edge.
        Vector3 edgeNormal = Vector3.Cross(closestEdge.direction, effectorUp);

        // ensure normal is exterior
        if (Vector3.Dot(edgeNormal, closestPoint - effectorAnchorPosition) < 0)
        {
            edgeNormal = -edgeNormal;
        }
        edgeNormal.Normalize();


        float worldSnapThreshold = MiscUtils.WorldSnapThresholdAtPoint(closestPoint, edgeNormal, m_snapManager.m_pixelSnapThresholdOnEdges, m_camera);

        // Picks whichever of the four horizontal effector axes is closest in direction to the edge
        // normal.
        float[] angles = new float[4];
        angles[0] = Vector3.Angle(effectorRight, edgeNormal); ;
        angles[1] = Vector3.Angle(-effectorRight, edgeNormal); ;
        angles[2] = Vector3.Angle(effectorForward, edgeNormal); ;
        angles[3] = Vector3.Angle(-effectorForward, edgeNormal); ;

        int minAngleIndex = 0;
        float minAngle = angles[0];
        for (int i = 0; i < angles.Length; ++i)
        {
            float angle = angles[i];
            if (angle < minAngle)
            {
                minAngle = angle;
                minAngleIndex = i;
            }
        }

        // find where to snap
        Vector3 snappingAxis = effectorUp;
        bool isSnapaxisX = true;
        // Both vectors are perpendicular to up, so every rotation axis here is parallel to up and
        // the effector only yaws. That is why effectorUp stays valid after the turn. Turning by
        // minAngle about the cross product brings the chosen axis onto the normal.
        switch (minAngleIndex)
        {
            case 0:
                snappingAxis = Vector3.Cross(effectorRight, edgeNormal);
                break;
            case 1:
                snappingAxis = Vector3.Cross(-effectorRight, edgeNormal);
                break;
            case 2:
                snappingAxis = Vector3.Cross(effectorForward, edgeNormal);
                isSnapaxisX = false;
                break;
            case 3:
                snappingAxis = Vector3.Cross(-effectorForward, edgeNormal);
                isSnapaxisX = false;
                break;
        }

        float snappinAxisToCenterDistance = 0;
        if (isSnapaxisX)
        {
            snappinAxisToCenterDistance = effectorExtents.x;
        }
        else
        {
            snappinAxisToCenterDistance = effectorExtents.z;
        }


        // Gap between the effector's side and the edge along the normal. For example, a half-width
        // of 0.4 with the edge 0.43 away gives 0.03, which a threshold of 0.05 accepts, and the
        // anchor moves 0.03 toward the edge.
        float perpendicularSnappingExcess = Mathf.Abs(Vector3.Dot(closestPoint - effectorAnchorPosition, edgeNormal)) - snappinAxisToCenterDistance;

        if (Mathf.Abs(perpendicularSnappingExcess) < worldSnapThreshold)
        {
            Vector3 newAnchor = effector.GetAnchor() + perpendicularSnappingExcess * edgeNormal;
            effector.SetAnchor(newAnchor);

            effector.Transform.RotateAround(effectorAnchorPosition, snappingAxis, minAngle);

            // The second stage works along the other horizontal axis, read after the rotation.
            Vector3 alongAxis = Vector3.zero;
            float alongAxisFaceExtent = 0;

            if (isSnapaxisX)
            {
                alongAxisFaceExtent = effectorExtents.z;
                alongAxis = effector.Transform.forward;
            }
            else
            {
                alongAxisFaceExtent = effectorExtents.x;
                alongAxis = effector.Transform.right;
            }

            m_snapSegment1 = null;

            effectorAnchorPosition = effector.GetCenter() - effectorExtents.y * effectorUp;


            float edgeVertex0AlongAxisExcess = Vector3.Dot(closestEdge.P0 - effectorAnchorPosition, alongAxis);
            float edgeVertex1AlongAxisExcess = Vector3.Dot(closestEdge.P1 - effectorAnchorPosition, alongAxis);


            float minAlongAxisExcess = 0;

            // The edge end nearer to the footprint centre along that axis is used.
            if (Mathf.Abs(edgeVertex0AlongAxisExcess) < Mathf.Abs(edgeVertex1AlongAxisExcess))
            {
                minAlongAxisExcess = edgeVertex0AlongAxisExcess;
            }
            else
            {
                minAlongAxisExcess = edgeVertex1AlongAxisExcess;
            }

            // Gap between the effector's side and that edge end. When it is within the threshold,
            // the effector slides so the side lines up with the end.
            float alongAxisSnappingExcess = Mathf.Abs(minAlongAxisExcess) - alongAxisFaceExtent;

            if (Mathf.Abs(alongAxisSnappingExcess) < worldSnapThreshold)
            {
                float minExcessSign = Mathf.Sign(minAlongAxisExcess);

                newAnchor += minExcessSign * alongAxisSnappingExcess * alongAxis;
                effector.SetAnchor(newAnchor);

                effectorAnchorPosition = effector.GetCenter() - effectorExtents.y * effectorUp;
                // Get center of snapped edge
                m_snapSegment1 = new MathUtils.Segment3(
                    effectorAnchorPosition + minExcessSign * alongAxisFaceExtent * alongAxis - 1.5f * snappinAxisToCenterDistance * edgeNormal,
                    effectorAnchorPosition + minExcessSign * alongAxisFaceExtent * alongAxis + 1.5f * snappinAxisToCenterDistance * edgeNormal);
            }
            else
            {
                effectorAnchorPosition = effector.GetCenter() - effectorExtents.y * effectorUp;
            }

            // Get center of snapped edge
            m_snapSegment0 = new MathUtils.Segment3(
                effectorAnchorPosition + snappinAxisToCenterDistance * edgeNormal - 1.5f * alongAxisFaceExtent * alongAxis,
                effectorAnchorPosition + snappinAxisToCenterDistance * edgeNormal + 1.5f * alongAxisFaceExtent * alongAxis);
            hasSnapped = true;
        }

        return hasSnapped;
    }

    /// <summary>
    /// Snapshot of the effector's frame for the children snap: an outward-facing plane for each of
    /// the four sides, and the footprint corners in order around the rectangle, all placed at
    /// anchor height.
    /// </summary>
    private class EffectorData
    {
        public Vector3 effectorCenterOnSurface;
        public Vector3 effectorAnchorPosition;
        public Vector3 effectorRight;
        public Vector3 effectorForward;
        public Vector3 effectorUp;
        public Vector3 effectorExtents;
        public MathUtils.Plane3[] planes;
        public Vector3[] points;

        public EffectorData()
        {
            planes = new MathUtils.Plane3[4];
            points = new Vector3[4];
        }

        public void Initialize(Node effector)
        {
            effectorRight = effector.Transform.right;
            effectorForward = effector.Transform.forward;
            effectorUp = effector.Transform.up;
            effectorExtents = effector.GetExtents();
            effectorAnchorPosition = effector.GetAnchor();
            // Moves the centre along up onto the plane through the anchor, so planes and corners
            // all lie at floor level.
            effectorCenterOnSurface = effector.GetCenter() - Vector3.Dot(effector.GetCenter() - effectorAnchorPosition, effectorUp) * effectorUp;

            planes[0] = new MathUtils.Plane3(
                effectorRight,
                effectorCenterOnSurface + effectorExtents.x * effectorRight);
            planes[1] = new MathUtils.Plane3(
                -effectorRight,
                effectorCenterOnSurface - effectorExtents.x * effectorRight);
            planes[2] = new MathUtils.Plane3(
                effectorForward,
                effectorCenterOnSurface + effectorExtents.z * effectorForward);
            planes[3] = new MathUtils.Plane3(
                -effectorForward,
                effectorCenterOnSurface - effectorExtents.z * effectorForward);


            points[0] = effectorCenterOnSurface - effectorExtents.x * effectorRight + effectorExtents.z * effectorForward;
            points[1] = effectorCenterOnSurface + effectorExtents.x * effectorRight + effectorExtents.z * effectorForward;
            points[2] = effectorCenterOnSurface + effectorExtents.x * effectorRight - effectorExtents.z * effectorForward;
            points[3] = effectorCenterOnSurface - effectorExtents.x * effectorRight - effectorExtents.z * effectorForward;
        }
    }
}
