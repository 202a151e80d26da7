using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 3D k-d tree over a set of points, answering the nearest point of a position.
/// </summary>
public class KdTree
{
    private class KdNode
    {
        public int pointIndex;  // index in m_points
        public int axis;
        public KdNode left;
        public KdNode right;
    }

    private Vector3[] m_points;
    private int[] m_indices;
    private KdNode m_root;

    public int Count
    {
        // The count comes from the indices given to build, not from the points.
        get { return m_indices == null ? 0 : m_indices.Length; }
    }

    /// <summary>
    /// Builds the tree. indices[i] is the value returned by nearest() for points[i].
    /// </summary>
    public void build(Vector3[] points, int[] indices)
    {
        m_points = points;
        m_indices = indices;
        // The order list holds positions into m_points and is permuted in place; indices must be
        // at least as long as points, because nearest() looks results up by point position.
        List<int> order = new List<int>(points.Length);
        for (int i = 0; i < points.Length; i++)
        {
            order.Add(i);
        }
        m_root = Build(order, 0, order.Count, 0);
    }

    private KdNode Build(List<int> order, int start, int end, int depth)
    {
        if (start >= end)
        {
            return null;
        }
        int axis = depth % 3;
        // Only the range [start, end) is sorted on this depth's axis, so sibling ranges keep their
        // own order.
        order.Sort(start, end - start, Comparer<int>.Create((a, b) => m_points[a][axis].CompareTo(m_points[b][axis])));
        // For example, start 0 and end 5 give median 2; positions 0..1 go left and 3..4 go right.
        int median = start + (end - start) / 2;
        KdNode node = new KdNode();
        node.pointIndex = order[median];
        node.axis = axis;
        node.left = Build(order, start, median, depth + 1);
        node.right = Build(order, median + 1, end, depth + 1);
        return node;
    }

    /// <summary>
    /// Returns the index (as given to build) of the point nearest to the position, -1 if the tree is empty.
    /// </summary>
    public int nearest(Vector3 position)
    {
        if (m_root == null)
        {
            return -1;
        }
        KdNode best = null;
        float bestSqrDistance = float.PositiveInfinity;
        Nearest(m_root, position, ref best, ref bestSqrDistance);
        // The root exists, so the first distance checked beats infinity and best is set.
        return m_indices[best.pointIndex];
    }

    private void Nearest(KdNode node, Vector3 position, ref KdNode best, ref float bestSqrDistance)
    {
        if (node == null)
        {
            return;
        }
        Vector3 point = m_points[node.pointIndex];
        float sqrDistance = (point - position).sqrMagnitude;
        if (sqrDistance < bestSqrDistance)
        {
            bestSqrDistance = sqrDistance;
            best = node;
        }
        // A negative delta places the query on the left side of the split plane. A delta of zero
        // is searched on the right first.
        float delta = position[node.axis] - point[node.axis];
        KdNode near = delta < 0f ? node.left : node.right;
        KdNode far = delta < 0f ? node.right : node.left;
        Nearest(near, position, ref best, ref bestSqrDistance);
        // The far side can only hold a closer point if the plane is nearer than the current best.
        // Both sides are squared, so no square root is taken. For example, delta 2 against best 3
        // gives 4 >= 3, so the far side is skipped.
        if (delta * delta < bestSqrDistance)
        {
            Nearest(far, position, ref best, ref bestSqrDistance);
        }
    }
}
