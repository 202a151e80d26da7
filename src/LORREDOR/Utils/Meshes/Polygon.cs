using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Utils.Meshes
{
    /// <summary>
    /// Simple polygon helpers.
    /// </summary>
    public static class Polygon
    {
        /// <summary>
        /// Signed area of the polygon: positive if its points turn counter-clockwise, negative if clockwise.
        /// </summary>
        public static float SignedArea(Vector2[] points)
        {
            float area = 0f;
            // Shoelace sum over the edges (j, i). The unit square (0,0),(1,0),(1,1),(0,1) gives 1.
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                area += points[j].x * points[i].y - points[i].x * points[j].y;
            }
            return 0.5f * area;
        }

        /// <summary>
        /// Triangulates the polygon (ear clipping). The triangles are indices in points, in clockwise order.
        /// If clockwiseOnly, a polygon whose points turn counter-clockwise gives no triangle (the caller may then reverse it),
        /// so that a polygon is always triangulated the same way.
        /// </summary>
        public static List<int> Triangulate(Vector2[] points, bool clockwiseOnly)
        {
            if (points == null || points.Length < 3)
            {
                return new List<int>();
            }
            // A zero-area polygon is not rejected here.
            if (clockwiseOnly && SignedArea(points) > 0f)
            {
                return new List<int>();
            }
            List<int> triangles = new TriangulatorEC().Triangulate(new List<Vector2>(points));
            // The triangulator emits counter-clockwise triples. Reversing the whole list also
            // reverses each triple, so [a,b,c,d,e,f] becomes [f,e,d,c,b,a] and every triangle
            // turns clockwise.
            triangles.Reverse();
            return triangles;
        }
    }
}
