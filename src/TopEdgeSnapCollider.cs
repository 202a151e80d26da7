/*
 * Snaps a node onto the nearest upper edge of the collider mesh. Start scans each triangle and
 * stores, in mesh-local space, the first edge whose two endpoints both lie above the bounds center
 * in y. TrySnap transforms these edges to world space and moves the node's anchor to the closest
 * point on them. It then stands the node upright along world up, turns its right axis horizontal
 * and perpendicular to that edge, and calls the item's drop hook. Awake must run first, because
 * Start fills the list that Awake creates.
 */
using UnityEngine;
using LORREDOR.Utils;
using System.Collections.Generic;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/TopEdgeSnapCollider")]
public class TopEdgeSnapCollider : SnapCollider
{
    /// <summary>
    /// Edges in mesh-local space, at most one per triangle. An edge shared by two triangles can
    /// appear twice.
    /// </summary>
    private List<MathUtils.Segment3> m_topEdges;

    /***************************************
     * @brief   Initialization.
     */

    public override void Awake()
    {
        base.Awake();

        // Instantiate array
        m_topEdges = new List<MathUtils.Segment3>();
    }

    public override void Start()
    {
        base.Start();

        // Find top edges
        // Cache mesh collider reference
        CustomMeshCollider meshCollider = GetComponent<CustomMeshCollider>();

        // Check for null mesh collider
        if (meshCollider == null)
        {
            Logger.LogError("Unable to find mesh collider! Destroying component.\n");
            Destroy(this);
            return;
        }

        Mesh mesh = meshCollider.Mesh;

        Vector3[] vs = mesh.vertices;
        int[] ts = mesh.triangles;

        // "Top" means a y value greater than the bounds center, not the highest vertices.
        Vector3 meshCenter = mesh.bounds.center;

        // Reads the index array three at a time, one triangle per step.
        for(int tIndex = 0; tIndex < ts.Length; tIndex += 3)
        {
            Vector3 v0 = vs[ts[tIndex]];
            Vector3 v1 = vs[ts[tIndex + 1]];
            Vector3 v2 = vs[ts[tIndex + 2]];

            float v0yToCenter = (v0 - meshCenter).y;
            float v1yToCenter = (v1 - meshCenter).y;
            float v2yToCenter = (v2 - meshCenter).y;

            // The else-if chain keeps only one edge per triangle. If all three vertices are above
            // the center, only v0-v1 is added.
            if (v0yToCenter > 0 && v1yToCenter > 0)
            {
                m_topEdges.Add(new MathUtils.Segment3(v0, v1));
            }
            else if (v1yToCenter > 0 && v2yToCenter > 0)
            {
                m_topEdges.Add(new MathUtils.Segment3(v1, v2));
            }
            else if (v2yToCenter > 0 && v0yToCenter > 0)
            {
                m_topEdges.Add(new MathUtils.Segment3(v2, v0));
            }
        }
    }

    /***************************************
     * @brief   Snaps effector node to
     *              collider.
     */

    public override bool TrySnap(Node effector)
    {
        Vector3 effectorPos = effector.GetAnchor();
        float shortestDist = Mathf.Infinity;
        Vector3 shortestProjPoint = Vector3.zero;
        MathUtils.Segment3 shortestSeg = null;

        // Project onto top edges
        for (int i = 0; i < m_topEdges.Count; i++)
        {
            MathUtils.Segment3 seg = m_topEdges[i];

            // Convert seg into world space
            seg = new MathUtils.Segment3(m_transform.TransformPoint(seg.P0), m_transform.TransformPoint(seg.P1));

            DrawUtils.DrawLine(seg.P0, seg.P1, Color.red, true);

            Vector3 proj = Vector3.zero;
            MathUtils.GetPoint3ClosestPointOnSegment3(effectorPos, seg, out proj);

            // Squared distances are enough to compare candidates and avoid a square root.
            float projDist = (proj - effectorPos).sqrMagnitude;
            if (projDist < shortestDist)
            {
                shortestDist = projDist;
                shortestProjPoint = proj;
                shortestSeg = seg;
            }
        }

        // With no stored edges nothing is moved and the snap reports failure.
        if (shortestSeg == null)
        {
            return false;
        }

        // Snap position
        effector.SetAnchor(shortestProjPoint);

        // Set rotations

        // Rotate to vertical
        Vector3 effectorUp = effector.Transform.up;
        float angle = Vector3.Angle(effectorUp, Vector3.up);
        Vector3 cross = Vector3.Cross(effectorUp, Vector3.up);
        // Turns the node's up axis onto world up.
        effector.Transform.Rotate(cross, angle, Space.World);
        
        // Rotate X axis so it is parallel to the edge
        Vector3 edgeTangent = Vector3.Cross(shortestSeg.direction, Vector3.up);
        edgeTangent.Normalize();
        Vector3 effRight = effector.Transform.right;
        angle = Vector3.Angle(effRight, edgeTangent);
        cross = Vector3.Cross(effRight, edgeTangent);
        effector.Transform.Rotate(cross, angle, Space.World);

        // Call item hook
        Item item = effector as Item;
        if (item != null)
        {
            item.OnDropTopEdgeSnap(Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        // The method returns true whenever an edge exists, even when the effector is not an Item.
        return true;
    }
}
