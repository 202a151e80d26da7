using UnityEngine;

/// <summary>
/// HUD renderer of a rectangle in the local XY plane (facing local -Z).
/// </summary>
public class HUDQuadRenderer : HUDRenderer
{
    /// <summary>
    /// Rebuilds the quad with the given size, centered on the local origin.
    /// </summary>
    public void UpdateMeshCentered(float width, float height)
    {
        float halfWidth = 0.5f * width;
        float halfHeight = 0.5f * height;
        SetQuad(new Vector3(-halfWidth, -halfHeight, 0f), new Vector3(halfWidth, halfHeight, 0f));
    }

    /// <summary>
    /// Rebuilds the quad with the given size, its lower left corner on the local origin.
    /// </summary>
    public void UpdateMesh(float width, float height)
    {
        SetQuad(Vector3.zero, new Vector3(width, height, 0f));
    }

    /// <summary>
    /// Corners go (min.x,min.y), (min.x,max.y), (max.x,max.y), (max.x,min.y), with UVs on the
    /// matching corners. Triangles 0-1-2 and 0-2-3 wind clockwise seen from -Z, Unity's front side,
    /// which matches the -forward normals.
    /// </summary>
    private void SetQuad(Vector3 min, Vector3 max)
    {
        m_mesh.Clear();
        m_mesh.vertices = new Vector3[]
        {
            new Vector3(min.x, min.y, 0f),
            new Vector3(min.x, max.y, 0f),
            new Vector3(max.x, max.y, 0f),
            new Vector3(max.x, min.y, 0f)
        };
        m_mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        m_mesh.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        m_mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        m_mesh.RecalculateBounds();
    }
}
