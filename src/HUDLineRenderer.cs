using System.Collections.Generic;
using UnityEngine;

public class HUDLineRenderer : HUDRenderer
{
    private float m_pixelWidth = 1.0f;
    private bool m_overlay;
    private int m_lastUpdatePointCount;
    
    /// <summary>
    /// Thickness of the rendered line in pixels
    /// </summary>
    public float PixelWidth
    {
        get { return m_pixelWidth; }
        set 
        { 
            m_pixelWidth = value;
            // The thickness is passed to the material's _Width property.
            m_material.SetFloat("_Width", m_pixelWidth);
        }
    }

    /// <summary>
    /// Determines whether the lines can be overlapped (render above) by other geometry, or not.
    /// </summary>
    public bool Overlay
    {
        get { return m_overlay; }
        set
        {
            m_overlay = value;
            if (m_overlay)
            {
                m_material.shader = GraphicsManager.GetInstance().m_thickLineOverlayShader;
            }
            else
            {
                m_material.shader = GraphicsManager.GetInstance().m_thickLineShader;
            }
        }
    }

    /// <summary>
    /// Creates a <c>HUDLineRenderer</c> GameObject.
    /// </summary>
    public static HUDLineRenderer Create(string name, Transform parent, Vector3 localPosition, Color color, float pixelWidth)
    {
        GameObject go = new GameObject(name);
        Transform goT = go.transform;
        goT.parent = parent;
        goT.localPosition = localPosition;
        goT.localRotation = Quaternion.identity;

        HUDLineRenderer lr = go.AddComponent<HUDLineRenderer>();

        lr.Color = color;
        lr.PixelWidth = pixelWidth;
       
        return lr;
    }

    protected override void Awake()
    {
        base.Awake();
        // Applies a line shader to the material at start-up, with the default value of m_overlay.
        Overlay = m_overlay;
        // -1 matches no point count, so the first update always allocates new arrays.
        m_lastUpdatePointCount = -1;
    }

    /// <summary>
    /// Updates the line with a list of points in world coordinates.
    /// 
    /// <param name="closeLine">
    /// Specifies whether the last point should be connected with the first in order to
    /// display a CLOSED loop in wireframe mode.
    /// </param>
    /// </summary>
    public void UpdateMesh(List<Vector3> points, bool closeLine)
    {

        if (points == null || points.Count == 0)
        {
            m_mesh.Clear();
            m_mesh.RecalculateBounds();
            return;
        }

        int[] triangleIndices = null;
        Vector3[] vertices = null;
        Vector3[] normals = null;
        Vector2[] uv = null;
        Vector2[] uv2 = null;

        int numPoints = points.Count;
        
        if (m_lastUpdatePointCount == points.Count)
        {
            //If the point count didn't changed, we don't need to reinitialize anything besides all these rather costly arrays
            triangleIndices = m_mesh.triangles;
            vertices = m_mesh.vertices;
            normals = m_mesh.normals;
            uv = m_mesh.uv;
            uv2 = m_mesh.uv2;
        }
        else
        {
            // 8 vertices and 18 indices (three quads) per point. For example, 4 points give 32
            // vertices and 72 indices. On an open line, the last point's slots keep their zero
            // values, which draw nothing.
            triangleIndices = new int[18*numPoints];
            vertices = new Vector3[8*numPoints];
            normals = new Vector3[8 * numPoints];
            uv = new Vector2[8 * numPoints];
            uv2 = new Vector2[8 * numPoints];
        }
        
        int indexBase = 0;
        int vIndex = 0;

        for (int pIndex = 0; pIndex < numPoints; pIndex++)
        {
            if (!closeLine && pIndex == numPoints - 1)
            {
                break;
            }

            Vector3 pStart = points[pIndex];
            // The last point wraps to the first, which only happens on a closed line.
            Vector3 pEnd = points[pIndex == numPoints - 1 ? 0 : pIndex + 1];

            for (int i = 0; i < 8; i++)
            {
                indexBase = 8*pIndex;
                vIndex = indexBase + i;
                // Each vertex holds the segment start as its position and the segment end in its
                // normal.
                vertices[vIndex] = pStart;
                normals[vIndex] = pEnd;
                // Integer division: 0 for i 0..3 and 1 for i 4..7.
                uv[vIndex] = new Vector2(i / 4,0);
                // x is -1 for i 0..1, 0 for i 2..5 and 1 for i 6..7. y is -1 for even i and +1 for
                // odd i.
                uv2[vIndex] = new Vector2(
                    i < 6 ? i < 2 ? -1 : 0 : 1, 
                    ((i % 2) - 0.5f) * 2.0f);
            }
            indexBase = pIndex*18;
            
            for (var i = 0; i < 3; i++)
            {
                // The three quads use vertex pairs 0-3, 2-5 and 4-7, sharing their middle pairs.
                var quadBaseIndex = pIndex*8 + i * 2;
                
                //setup triangles
                triangleIndices[indexBase++] = quadBaseIndex + 1;
                triangleIndices[indexBase++] = quadBaseIndex;
                triangleIndices[indexBase++] = quadBaseIndex + 2;
                triangleIndices[indexBase++] = quadBaseIndex + 1;
                triangleIndices[indexBase++] = quadBaseIndex + 2;
                triangleIndices[indexBase++] = quadBaseIndex + 3;
            }
        }

        // Clears the indices first so the old ones never point past a smaller new vertex array,
        // which Unity rejects.
        m_mesh.triangles = null;
        m_mesh.vertices = vertices;
        m_mesh.normals = normals;
        m_mesh.uv = uv;
        m_mesh.uv2 = uv2;
        m_mesh.triangles = triangleIndices;
        m_mesh.RecalculateBounds();
    }
}
