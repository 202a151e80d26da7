/*
 * Property setters store the value and rebuild at once, while Create assigns fields directly.
 * Rebuild draws nothing until UpdateMesh has supplied at least two points. UpdateMesh keeps the
 * points in local space, so the arrow follows its transform afterwards. Rebuild turns each
 * consecutive pair of points into a quad, with a start head on the first segment and an end head
 * on the last. With fixed size or billboarding, LateUpdate rebuilds every frame because the pixel
 * scale and view direction follow the main camera.
 */
using UnityEngine;

/// <summary>
/// HUD renderer of an arrow: a flat line through points with a head at one or both ends.
/// The arrow lies in the local XZ plane, or faces the camera if Billboard.
/// Sizes are in world units, or in pixels once EnableFixedSize has been called.
/// </summary>
public class HUDArrowRenderer : HUDRenderer
{
    private ArrowType m_arrowType = ArrowType.Single;
    private bool m_billboard = false;
    private float m_lineWidth = 0.02f;
    private float m_arrowWidth = 0.1f;
    private float m_arrowLength = 0.2f;
    /// <summary>
    /// Caps each head at this fraction of its segment's length; with 0.5, two heads on one segment
    /// can just meet.
    /// </summary>
    private float m_arrowMaxSizeRate = 0.5f;

    private bool m_fixedSize = false;
    private float m_lineWidthPixels;
    private float m_arrowWidthPixels;
    private float m_arrowLengthPixels;

    private Vector3[] m_localPoints;
    /// <summary>
    /// Multiplies all three sizes; only UpdateMesh sets it, and a call with null points leaves it
    /// unchanged.
    /// </summary>
    private float m_sizeScale = 1f;

    public ArrowType ArrowType
    {
        get { return m_arrowType; }
        set { m_arrowType = value; Rebuild(); }
    }

    public bool Billboard
    {
        get { return m_billboard; }
        set { m_billboard = value; Rebuild(); }
    }

    public float LineWidth
    {
        get { return m_lineWidth; }
        set { m_lineWidth = value; Rebuild(); }
    }

    public float ArrowWidth
    {
        get { return m_arrowWidth; }
        set { m_arrowWidth = value; Rebuild(); }
    }

    /// <summary>
    /// Length of an arrow head (world units; with a fixed size, its current world length)
    /// </summary>
    public float ArrowLength
    {
        // With fixed size the getter turns pixels into the current world length and ignores the
        // stored value; the setter still changes only the world-unit length used without fixed
        // size.
        get { return m_fixedSize ? m_arrowLengthPixels * WorldUnitsPerPixel() : m_arrowLength; }
        set { m_arrowLength = value; Rebuild(); }
    }

    /// <summary>
    /// Maximum length of an arrow head, relative to the length of its segment
    /// </summary>
    public float ArrowMaxSizeRate
    {
        get { return m_arrowMaxSizeRate; }
        set { m_arrowMaxSizeRate = value; Rebuild(); }
    }

    /// <summary>
    /// Creates an arrow renderer game object.
    /// </summary>
    public static HUDArrowRenderer Create(string name, ArrowType arrowType, float lineWidth, float arrowWidth, float arrowLength, Color color, bool billboard)
    {
        GameObject go = new GameObject(name);
        HUDArrowRenderer arrowRenderer = go.AddComponent<HUDArrowRenderer>();
        // Fields are set directly, which skips the rebuild each property setter would trigger.
        arrowRenderer.m_arrowType = arrowType;
        arrowRenderer.m_lineWidth = lineWidth;
        arrowRenderer.m_arrowWidth = arrowWidth;
        arrowRenderer.m_arrowLength = arrowLength;
        arrowRenderer.m_billboard = billboard;
        arrowRenderer.Color = color;
        return arrowRenderer;
    }

    /// <summary>
    /// Gives the sizes in screen pixels: the arrow keeps the same size on screen whatever its distance.
    /// </summary>
    public void EnableFixedSize(float lineWidthPixels, float arrowWidthPixels, float arrowLengthPixels)
    {
        // The pixel sizes take the place of the world sizes in Rebuild without overwriting them,
        // so DisableFixedSize brings back the earlier world sizes.
        m_fixedSize = true;
        m_lineWidthPixels = lineWidthPixels;
        m_arrowWidthPixels = arrowWidthPixels;
        m_arrowLengthPixels = arrowLengthPixels;
        Rebuild();
    }

    public void DisableFixedSize()
    {
        m_fixedSize = false;
        Rebuild();
    }

    /// <summary>
    /// Rebuilds the arrow through the points, given in world or local space.
    /// The sizes are multiplied by sizeScale and the points moved by offset (in the points' space).
    /// </summary>
    public void UpdateMesh(Vector3[] points, Space space = Space.World, float sizeScale = 1f, Vector3 offset = default(Vector3))
    {
        if (points == null)
        {
            m_localPoints = null;
            Rebuild();
            return;
        }
        // Points are converted once with the current transform; world points given here then move
        // with the object, not stay put in the world.
        m_localPoints = new Vector3[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 point = points[i] + offset;
            m_localPoints[i] = space == Space.World ? m_transform.InverseTransformPoint(point) : point;
        }
        m_sizeScale = sizeScale;
        Rebuild();
    }

    private void LateUpdate()
    {
        // sizes and orientation depend on the camera
        if ((m_fixedSize || m_billboard) && IsEnabled)
        {
            Rebuild();
        }
    }

    private float WorldUnitsPerPixel()
    {
        Camera camera = Camera.main;
        if (camera == null || Screen.height <= 0)
        {
            return 0.001f;
        }
        if (camera.orthographic)
        {
            return 2f * camera.orthographicSize / Screen.height;
        }
        // Depth of the transform's origin along the view axis, so one scale serves the whole
        // arrow.
        float distance = Vector3.Dot(m_transform.position - camera.transform.position, camera.transform.forward);
        distance = Mathf.Max(distance, camera.nearClipPlane);
        // Example: 60° field of view, 1000 pixels high, 5 units deep gives 2·5·0.577/1000 ≈ 0.0058
        // units per pixel.
        return 2f * distance * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad) / Screen.height;
    }

    private void Rebuild()
    {
        if (m_mesh == null)
        {
            return;
        }
        m_mesh.Clear();
        // Fewer than two points leave an empty mesh.
        if (m_localPoints == null || m_localPoints.Length < 2)
        {
            m_mesh.RecalculateBounds();
            return;
        }

        float unit = m_fixedSize ? WorldUnitsPerPixel() : 1f;
        float lineWidth = m_sizeScale * (m_fixedSize ? m_lineWidthPixels * unit : m_lineWidth);
        float arrowWidth = m_sizeScale * (m_fixedSize ? m_arrowWidthPixels * unit : m_arrowWidth);
        float arrowLength = m_sizeScale * (m_fixedSize ? m_arrowLengthPixels * unit : m_arrowLength);

        // Without billboarding the width runs across local up, so the arrow lies flat in the XZ
        // plane; billboarding sets the width across the camera's view direction.
        Vector3 localViewDirection = Vector3.up;
        Camera camera = Camera.main;
        if (m_billboard && camera != null)
        {
            localViewDirection = m_transform.InverseTransformDirection(camera.transform.forward);
        }

        int segmentCount = m_localPoints.Length - 1;
        // Upper bound of 4 vertices per segment plus 3 for each of at most two heads; the arrays
        // are trimmed after the loop.
        Vector3[] vertices = new Vector3[4 * segmentCount + 6];
        int[] triangles = new int[6 * segmentCount + 6];
        int v = 0;
        int t = 0;
        for (int i = 0; i < segmentCount; i++)
        {
            Vector3 start = m_localPoints[i];
            Vector3 end = m_localPoints[i + 1];
            Vector3 direction = end - start;
            float length = direction.magnitude;
            // Zero-length segments are skipped along with any head they would carry, and their
            // unused slots are trimmed away.
            if (length < Mathf.Epsilon)
            {
                continue;
            }
            direction /= length;
            Vector3 side = Vector3.Cross(localViewDirection, direction).normalized;
            // A segment parallel to the view direction takes its width from a side built with
            // local forward.
            if (side == Vector3.zero)
            {
                side = Vector3.Cross(Vector3.forward, direction).normalized;
            }
            // Example: a 0.3 unit segment with rate 0.5 caps a 0.2 unit head at 0.15.
            float headLength = Mathf.Min(arrowLength, m_arrowMaxSizeRate * length);
            // Only the first segment can carry a start head and only the last an end head, so a
            // polyline gets at most two heads.
            bool headAtStart = m_arrowType == ArrowType.Double && i == 0;
            bool headAtEnd = m_arrowType != ArrowType.None && i == segmentCount - 1;
            Vector3 lineStart = headAtStart ? start + headLength * direction : start;
            Vector3 lineEnd = headAtEnd ? end - headLength * direction : end;

            Vector3 halfWidth = 0.5f * lineWidth * side;
            vertices[v] = lineStart - halfWidth;
            vertices[v + 1] = lineStart + halfWidth;
            vertices[v + 2] = lineEnd + halfWidth;
            vertices[v + 3] = lineEnd - halfWidth;
            triangles[t++] = v; triangles[t++] = v + 1; triangles[t++] = v + 2;
            triangles[t++] = v; triangles[t++] = v + 2; triangles[t++] = v + 3;
            v += 4;

            Vector3 halfArrowWidth = 0.5f * arrowWidth * side;
            if (headAtStart)
            {
                vertices[v] = start;
                vertices[v + 1] = lineStart - halfArrowWidth;
                vertices[v + 2] = lineStart + halfArrowWidth;
                // The reversed index order gives the heads the same facing as the line quads,
                // given how their vertices are placed.
                triangles[t++] = v; triangles[t++] = v + 2; triangles[t++] = v + 1;
                v += 3;
            }
            if (headAtEnd)
            {
                vertices[v] = end;
                vertices[v + 1] = lineEnd + halfArrowWidth;
                vertices[v + 2] = lineEnd - halfArrowWidth;
                triangles[t++] = v; triangles[t++] = v + 2; triangles[t++] = v + 1;
                v += 3;
            }
        }
        System.Array.Resize(ref vertices, v);
        System.Array.Resize(ref triangles, t);
        m_mesh.vertices = vertices;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
    }
}
