using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Utils.Meshes
{
    /// <summary>
    /// Mesh topology helpers. A triangle is designated by its index t: its vertices are indices[3t], indices[3t+1], indices[3t+2].
    /// </summary>
    public static class MeshUtils
    {
        /// <summary>
        /// Compared with a squared distance, so positions up to 1e-5 apart count as the same
        /// vertex.
        /// </summary>
        private const float c_samePositionSqrEpsilon = 1e-10f;

        /// <summary>
        /// The triangles having the vertex (or a vertex at the same position, meshes split their vertices per face).
        /// </summary>
        public static void FindVertexNeighbouringTriangles(int[] indices, Vector3[] vertices, int vertexId, out int[] triangles)
        {
            triangles = null;
            // An invalid vertex id gives null, not an empty array.
            if (indices == null || vertices == null || vertexId < 0 || vertexId >= vertices.Length)
            {
                return;
            }
            Vector3 position = vertices[vertexId];
            List<int> found = new List<int>();
            // Trailing indices that do not complete a triangle are ignored.
            for (int t = 0; 3 * t + 2 < indices.Length; t++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int index = indices[3 * t + k];
                    if (index == vertexId || (vertices[index] - position).sqrMagnitude <= c_samePositionSqrEpsilon)
                    {
                        // Break so that a triangle touching the position through several split
                        // copies is listed only once.
                        found.Add(t);
                        break;
                    }
                }
            }
            triangles = found.ToArray();
        }

        /// <summary>
        /// The unit normals of the triangles (by the winding of their vertices), in the mesh space.
        /// </summary>
        public static void GetTrianglesFaceNormals(int[] indices, Vector3[] vertices, int[] triangles, out Vector3[] normals)
        {
            normals = null;
            if (indices == null || vertices == null || triangles == null)
            {
                return;
            }
            normals = new Vector3[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                int t = triangles[i];
                Vector3 a = vertices[indices[3 * t]];
                Vector3 b = vertices[indices[3 * t + 1]];
                Vector3 c = vertices[indices[3 * t + 2]];
                // The sign follows the vertex order: swapping two indices flips the normal. A
                // degenerate triangle gives a zero vector.
                normals[i] = Vector3.Cross(b - a, c - a).normalized;
            }
        }
    }
}
