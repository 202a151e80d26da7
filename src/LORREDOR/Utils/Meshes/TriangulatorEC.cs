/*
 * Triangulates polygons given as index lists into one point list. The outer loop is turned
 * counter-clockwise and holes clockwise. Each hole is spliced into the outer loop by a bridge
 * edge. The resulting single loop is cut into triangles by removing ears one by one, and each
 * triangle's three indices are appended to a flat list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Utils.Meshes
{
    /// <summary>
    /// Ear clipping triangulation of a simple 2D polygon, optionally with holes.
    /// Holes are bridged to the outer polygon, then ears are clipped one by one.
    /// The triangles are returned as indices in the given points list, in counter-clockwise order (as the outer polygon once
    /// turned counter-clockwise): ControlWall's openings and ControlOutline's ceiling use them as they are, its floor reversed.
    /// </summary>
    public class TriangulatorEC
    {
        /// <summary>
        /// Set at the start of each triangulation and read by every helper; the polygon lists hold
        /// indices into it.
        /// </summary>
        private List<Vector2> m_points;

        public TriangulatorEC()
        {
        }

        /// <summary>
        /// Triangulates a polygon given by its points (in order).
        /// </summary>
        public List<int> Triangulate(List<Vector2> points)
        {
            // Identity indices 0..n-1 describe the whole list as one outer loop with no holes.
            List<int> outer = new List<int>(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                outer.Add(i);
            }
            return Triangulate(points, outer, null);
        }

        /// <summary>
        /// Triangulates the polygon given by outer indices, minus the holes given by inner indices.
        /// </summary>
        public List<int> Triangulate(List<Vector2> points, List<int> outer, List<List<int>> holes)
        {
            List<int> triangles = new List<int>();
            // Null points, or fewer than three outer indices, give an empty list.
            if (points == null || outer == null || outer.Count < 3)
            {
                return triangles;
            }
            m_points = points;

            // Outer polygon counter clockwise, holes clockwise
            List<int> polygon = new List<int>(outer);
            // Positive area means counter-clockwise; e.g. the square (0,0),(1,0),(1,1),(0,1) gives
            // +1. The reversal works on a copy, so the caller's list is untouched.
            if (SignedArea(polygon) < 0f)
            {
                polygon.Reverse();
            }

            if (holes != null && holes.Count > 0)
            {
                List<List<int>> sortedHoles = new List<List<int>>();
                foreach (List<int> hole in holes)
                {
                    // Holes with fewer than three indices are dropped.
                    if (hole == null || hole.Count < 3)
                    {
                        continue;
                    }
                    // Copied so that reversing it leaves the caller's hole list unchanged.
                    List<int> h = new List<int>(hole);
                    if (SignedArea(h) > 0f)
                    {
                        h.Reverse();
                    }
                    sortedHoles.Add(h);
                }
                // Bridge the holes from the rightmost one
                sortedHoles.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));
                // Each bridge changes polygon, so later holes look for their bridge in a loop that
                // already includes the earlier holes.
                foreach (List<int> hole in sortedHoles)
                {
                    BridgeHole(polygon, hole);
                }
            }

            ClipEars(polygon, triangles);
            return triangles;
        }

        /// <summary>
        /// Shoelace formula over the index list, as in Polygon.SignedArea.
        /// </summary>
        private float SignedArea(List<int> polygon)
        {
            float area = 0f;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Vector2 a = m_points[polygon[j]];
                Vector2 b = m_points[polygon[i]];
                area += a.x * b.y - b.x * a.y;
            }
            return 0.5f * area;
        }

        private float MaxX(List<int> polygon)
        {
            // An empty list gives negative infinity.
            float max = float.NegativeInfinity;
            foreach (int index in polygon)
            {
                max = Mathf.Max(max, m_points[index].x);
            }
            return max;
        }

        /// <summary>
        /// Positive when a, b, c turn counter-clockwise; e.g. (0,0),(1,0),(0,1) gives 1.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        private static bool IsInsideTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Points on an edge count as inside. The triangle must be counter-clockwise.
            return Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;
        }

        /// <summary>
        /// Joins a hole to the polygon through a bridge from the rightmost hole vertex to a visible polygon vertex.
        /// </summary>
        private void BridgeHole(List<int> polygon, List<int> hole)
        {
            // On ties the first rightmost vertex is kept.
            int holeStart = 0;
            for (int i = 1; i < hole.Count; i++)
            {
                if (m_points[hole[i]].x > m_points[hole[holeStart]].x)
                {
                    holeStart = i;
                }
            }
            Vector2 m = m_points[hole[holeStart]];

            // Closest edge hit by the ray going to +x from m
            int bridge = -1;
            float closestX = float.PositiveInfinity;
            Vector2 hit = Vector2.zero;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = m_points[polygon[i]];
                Vector2 b = m_points[polygon[(i + 1) % polygon.Count]];
                // Edges wholly above or below the ray are skipped; an edge with an end exactly at
                // m.y is kept.
                if ((a.y > m.y) == (b.y > m.y) && a.y != m.y && b.y != m.y)
                {
                    continue;
                }
                // A horizontal edge would divide by zero below.
                if (a.y == b.y)
                {
                    continue;
                }
                // Example: edge (2,0)-(2,4) and m (1,1) give t = 0.25, x = 2, hit (2,1).
                float t = (m.y - a.y) / (b.y - a.y);
                if (t < 0f || t > 1f)
                {
                    continue;
                }
                float x = a.x + t * (b.x - a.x);
                if (x >= m.x && x < closestX)
                {
                    closestX = x;
                    hit = new Vector2(x, m.y);
                    // The hit edge's end with the larger x is taken as the first bridge candidate.
                    bridge = a.x > b.x ? i : (i + 1) % polygon.Count;
                }
            }
            // With no edge to the right, the hole is left out and never triangulated.
            if (bridge < 0)
            {
                return;
            }

            // A reflex vertex inside the triangle (m, hit, bridge) would hide the bridge vertex: take the one with the smallest angle
            Vector2 p = m_points[polygon[bridge]];
            // A hit exactly on the candidate vertex means that vertex is visible from m as it is.
            if (hit != p)
            {
                float bestAngle = float.PositiveInfinity;
                for (int i = 0; i < polygon.Count; i++)
                {
                    Vector2 v = m_points[polygon[i]];
                    if (i == bridge || v.x < m.x)
                    {
                        continue;
                    }
                    Vector2 prev = m_points[polygon[(i + polygon.Count - 1) % polygon.Count]];
                    Vector2 next = m_points[polygon[(i + 1) % polygon.Count]];
                    // Collinear vertices count as reflex here.
                    bool reflex = Cross(prev, v, next) <= 0f;
                    if (!reflex)
                    {
                        continue;
                    }
                    // The corner order is chosen so IsInsideTriangle always gets a
                    // counter-clockwise triangle.
                    bool inside = Cross(m, hit, p) >= 0f ? IsInsideTriangle(v, m, hit, p) : IsInsideTriangle(v, m, p, hit);
                    if (inside)
                    {
                        // The angle between the +x ray and m→v; the smallest angle wins.
                        float angle = Mathf.Abs(Mathf.Atan2(v.y - m.y, v.x - m.x));
                        if (angle < bestAngle)
                        {
                            bestAngle = angle;
                            bridge = i;
                        }
                    }
                }
            }

            // Example: polygon P0..P3, bridge 1, hole H0..H2 starting at H0 give P0 P1 H0 H1 H2 H0
            // P1 P2 P3, which is 4+3+2 = 9 entries.
            List<int> merged = new List<int>(polygon.Count + hole.Count + 2);
            for (int i = 0; i <= bridge; i++)
            {
                merged.Add(polygon[i]);
            }
            for (int i = 0; i <= hole.Count; i++)
            {
                merged.Add(hole[(holeStart + i) % hole.Count]);
            }
            merged.Add(polygon[bridge]);
            for (int i = bridge + 1; i < polygon.Count; i++)
            {
                merged.Add(polygon[i]);
            }
            // Replaced in place so the caller's polygon holds the merged loop.
            polygon.Clear();
            polygon.AddRange(merged);
        }

        private void ClipEars(List<int> polygon, List<int> triangles)
        {
            List<int> remaining = new List<int>(polygon);
            // Stops the loop if no ear is ever found; e.g. 10 vertices allow 210 steps.
            int guard = 2 * remaining.Count * remaining.Count + 10;
            int i = 0;
            while (remaining.Count > 3 && guard-- > 0)
            {
                int count = remaining.Count;
                int prev = remaining[(i + count - 1) % count];
                int cur = remaining[i % count];
                int next = remaining[(i + 1) % count];
                if (IsEar(remaining, prev, cur, next))
                {
                    // Added in prev, cur, next order, which is counter-clockwise.
                    triangles.Add(prev);
                    triangles.Add(cur);
                    triangles.Add(next);
                    remaining.RemoveAt(i % count);
                    // Moves back to the previous vertex, whose ear status may have changed; e.g.
                    // with count 5, i = 2 becomes 1, and i = 0 becomes 3, the last one.
                    i = (i + count - 2) % (count - 1);
                }
                else
                {
                    i = (i + 1) % count;
                }
            }
            // The final three vertices are added only if they turn strictly counter-clockwise.
            if (remaining.Count == 3 && Cross(m_points[remaining[0]], m_points[remaining[1]], m_points[remaining[2]]) > 0f)
            {
                triangles.Add(remaining[0]);
                triangles.Add(remaining[1]);
                triangles.Add(remaining[2]);
            }
        }

        private bool IsEar(List<int> polygon, int prev, int cur, int next)
        {
            Vector2 a = m_points[prev];
            Vector2 b = m_points[cur];
            Vector2 c = m_points[next];
            // Reflex and collinear corners are never ears.
            if (Cross(a, b, c) <= 0f)
            {
                return false;
            }
            for (int i = 0; i < polygon.Count; i++)
            {
                int index = polygon[i];
                if (index == prev || index == cur || index == next)
                {
                    continue;
                }
                Vector2 p = m_points[index];
                // Other indices at a corner's position do not block the ear.
                if (p == a || p == b || p == c)
                {
                    continue;
                }
                if (IsInsideTriangle(p, a, b, c))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
