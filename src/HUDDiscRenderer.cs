using UnityEngine;

/// <summary>
/// HUD renderer of a disc sector in the local XZ plane (used to show the angle of a rotation).
/// </summary>
public class HUDDiscRenderer : HUDRenderer
{
    public float m_radius = 1.0f;
    public bool m_clockWise = true;
    public int m_segmentCount = 64;

    /// <summary>
    /// Rebuilds the sector from the local +Z axis, over fillRate turns (0..1), clockwise or not seen from above.
    /// </summary>
    public void UpdateMesh(float fillRate)
    {
        m_mesh.Clear();
        // The sign is dropped: the direction comes only from m_clockWise. Values above 1 give a
        // full disc.
        fillRate = Mathf.Clamp01(Mathf.Abs(fillRate));
        // The segment count is proportional to the sweep, at least 1. For example, fillRate 0.25
        // with 64 segments gives 16.
        int segments = Mathf.Max(1, Mathf.CeilToInt(fillRate * m_segmentCount));
        if (fillRate <= 0f)
        {
            m_mesh.RecalculateBounds();
            return;
        }

        float sweep = fillRate * 2f * Mathf.PI * (m_clockWise ? 1f : -1f);
        // A fan: the centre plus segments + 1 rim points.
        Vector3[] vertices = new Vector3[segments + 2];
        Vector3[] normals = new Vector3[segments + 2];
        Vector2[] uv = new Vector2[segments + 2];
        int[] triangles = new int[3 * segments];

        vertices[0] = Vector3.zero;
        normals[0] = Vector3.up;
        uv[0] = new Vector2(0.5f, 0.5f);
        for (int i = 0; i <= segments; i++)
        {
            float angle = sweep * i / segments;
            Vector3 direction = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
            vertices[i + 1] = m_radius * direction;
            normals[i + 1] = Vector3.up;
            // Maps the unit disc onto the texture square centred at (0.5, 0.5).
            uv[i + 1] = new Vector2(0.5f + 0.5f * direction.x, 0.5f + 0.5f * direction.z);
        }
        for (int i = 0; i < segments; i++)
        {
            // front face up whatever the direction of the sweep
            triangles[3 * i] = 0;
            triangles[3 * i + 1] = m_clockWise ? i + 1 : i + 2;
            triangles[3 * i + 2] = m_clockWise ? i + 2 : i + 1;
        }
        m_mesh.vertices = vertices;
        m_mesh.normals = normals;
        m_mesh.uv = uv;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
    }
}
