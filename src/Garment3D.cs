/*
 * Copies a renderer's vertex, normal, UV and triangle lists into new Unity arrays, narrowing
 * doubles to float.
 */
using UnityEngine;

internal class Garment3D
{
    public static void GetMeshData(Garment3DRenderer rend, ref Vector3[] meshVertices, ref int[] meshTriangles, ref Vector2[] meshUV, ref Vector3[] meshNormals)
    {
        meshVertices = new Vector3[rend.vertices.Count];
        meshTriangles = new int[rend.triangles.Count];
        meshUV = new Vector2[rend.uv.Count];
        meshNormals = new Vector3[rend.normals.Count];

        // Normals and UVs are read by vertex index, so those lists need at least as many entries
        // as vertices.
        for (int i = 0; i < meshVertices.Length; i++)
        {
            var vertex = rend.vertices[i];
            var normal = rend.normals[i];
            var uv = rend.uv[i];
            meshVertices[i] = new Vector3((float)vertex.x, (float)vertex.y, (float)vertex.z);
            meshNormals[i] = new Vector3((float)normal.x, (float)normal.y, (float)normal.z);
            meshUV[i] = new Vector2((float)uv.m_x, (float)uv.m_y);
        }

        // Triangle indices are copied unchanged and refer to the vertex order above.
        for (int i = 0; i < rend.triangles.Count; i++)
            meshTriangles[i] = rend.triangles[i];
    }
}
