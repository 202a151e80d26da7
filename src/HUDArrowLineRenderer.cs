/*
 * While shown, LateUpdate rebuilds the mesh every frame in the object's local space from the world
 * endpoints, turning pixel sizes into world units at the line's midpoint, then tests a left click
 * against the projected segment. OnGUI draws the label centred on the projected midpoint. Show
 * re-enables the renderer and rebuilds at once; Hide only disables rendering and stops the
 * per-frame work, leaving the last mesh in place. The mesh is made in Awake, so Refresh does
 * nothing before Awake.
 */
using System;
using UnityEngine;

/// <summary>
/// Draws a measuring line between two world points: a line with arrow heads of a fixed size in pixels,
/// in the plane of the given normal, and its label. Uses the MeshRenderer (material) of its game object.
/// Raises OnClick when the line is clicked.
/// </summary>
public class HUDArrowLineRenderer : MonoBehaviour
{
    /// <summary>
    /// Double puts heads at both ends, None at neither, and any other value puts one head at the
    /// end point only.
    /// </summary>
    public ArrowType m_arrowType = ArrowType.Double;
    /// <summary>Length of the arrow heads in pixels</summary>
    public float m_arrowLength = 10f;
    /// <summary>Width of the arrow heads in pixels</summary>
    public float m_arrowWidth = 10f;
    /// <summary>Width of the line in pixels</summary>
    public float m_lineWidth = 2f;
    public Color m_arrowColor = Color.white;
    public Color m_lineColor = Color.white;
    /// <summary>Render above the other geometry</summary>
    public bool m_overlay = false;
    public string m_label = string.Empty;
    public bool m_showLabel = true;
    public Color m_labelColor = Color.white;
    /// <summary>World position of the start of the line</summary>
    public Vector3 m_start;
    /// <summary>World position of the end of the line</summary>
    public Vector3 m_end;
    /// <summary>Normal of the plane the arrow heads lie in</summary>
    public Vector3 normal = Vector3.up;
    /// <summary>Distance in pixels under which a click hits the line</summary>
    public float m_clickPixelThreshold = 6f;

    public event Action OnClick;

    private Transform m_transform;
    private Mesh m_mesh;
    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;
    /// <summary>
    /// Starts true, so a newly added renderer draws and refreshes without a Show call.
    /// </summary>
    private bool m_isShown = true;

    public bool IsShown
    {
        get { return m_isShown; }
    }

    public string Label
    {
        get { return m_label; }
    }

    private void Awake()
    {
        m_transform = transform;
        m_meshFilter = GetComponent<MeshFilter>();
        if (m_meshFilter == null)
        {
            m_meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        m_mesh = new Mesh();
        m_mesh.name = name;
        m_meshFilter.mesh = m_mesh;
        m_meshRenderer = GetComponent<MeshRenderer>();
        if (m_meshRenderer == null)
        {
            m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
    }

    public void Show()
    {
        m_isShown = true;
        if (m_meshRenderer != null)
        {
            m_meshRenderer.enabled = true;
        }
        Refresh();
    }

    public void Hide()
    {
        m_isShown = false;
        if (m_meshRenderer != null)
        {
            m_meshRenderer.enabled = false;
        }
    }

    public void SetLabel(string label)
    {
        m_label = label;
    }

    /// <summary>
    /// Rebuilds the mesh from the current start, end, sizes and colours.
    /// </summary>
    public void Refresh()
    {
        if (m_mesh == null)
        {
            return;
        }
        m_mesh.Clear();
        Vector3 start = m_transform.InverseTransformPoint(m_start);
        Vector3 end = m_transform.InverseTransformPoint(m_end);
        Vector3 direction = end - start;
        float length = direction.magnitude;
        // Coincident endpoints leave an empty mesh instead of dividing by zero.
        if (length < Mathf.Epsilon)
        {
            m_mesh.RecalculateBounds();
            return;
        }
        direction /= length;
        Vector3 localNormal = m_transform.InverseTransformDirection(normal);
        // side lies in the plane of normal, across the line; it is zero when the line runs along
        // normal, hence the fallback built from local forward.
        Vector3 side = Vector3.Cross(localNormal, direction).normalized;
        if (side == Vector3.zero)
        {
            side = Vector3.Cross(Vector3.forward, direction).normalized;
        }

        // Example: perspective camera, 60° field of view, 1080 pixels high, midpoint 10 units deep
        // gives 2·10·tan30°/1080 ≈ 0.0107 units per pixel, so a 10 pixel head is about 0.107 units
        // long.
        float unit = WorldUnitsPerPixel(0.5f * (m_start + m_end));
        // Each head is capped at half the line, so two heads at most meet in the middle; a 0.15
        // unit line turns 0.107 unit heads into 0.075.
        float headLength = Mathf.Min(m_arrowLength * unit, 0.5f * length);
        bool headAtStart = m_arrowType == ArrowType.Double;
        bool headAtEnd = m_arrowType != ArrowType.None;
        Vector3 lineStart = headAtStart ? start + headLength * direction : start;
        Vector3 lineEnd = headAtEnd ? end - headLength * direction : end;
        Vector3 halfLine = 0.5f * m_lineWidth * unit * side;
        Vector3 halfHead = 0.5f * m_arrowWidth * unit * side;

        // Sized for the largest case, 4 line vertices plus 3 per head and 2 line triangles plus 1
        // per head, then trimmed to the counts used.
        Vector3[] vertices = new Vector3[10];
        Color[] colors = new Color[10];
        int[] triangles = new int[12];
        int v = 0, t = 0;
        // The line quad runs from lineStart to lineEnd, shortened by the head lengths so the bar
        // does not overlap the heads.
        vertices[v] = lineStart + halfLine; vertices[v + 1] = lineStart - halfLine; vertices[v + 2] = lineEnd - halfLine; vertices[v + 3] = lineEnd + halfLine;
        for (int i = 0; i < 4; i++) { colors[v + i] = m_lineColor; }
        triangles[t++] = v; triangles[t++] = v + 1; triangles[t++] = v + 2;
        triangles[t++] = v; triangles[t++] = v + 2; triangles[t++] = v + 3;
        v += 4;
        if (headAtStart)
        {
            vertices[v] = start; vertices[v + 1] = lineStart - halfHead; vertices[v + 2] = lineStart + halfHead;
            for (int i = 0; i < 3; i++) { colors[v + i] = m_arrowColor; }
            triangles[t++] = v; triangles[t++] = v + 1; triangles[t++] = v + 2;
            v += 3;
        }
        if (headAtEnd)
        {
            vertices[v] = end; vertices[v + 1] = lineEnd + halfHead; vertices[v + 2] = lineEnd - halfHead;
            for (int i = 0; i < 3; i++) { colors[v + i] = m_arrowColor; }
            triangles[t++] = v; triangles[t++] = v + 1; triangles[t++] = v + 2;
            v += 3;
        }
        Array.Resize(ref vertices, v);
        Array.Resize(ref colors, v);
        Array.Resize(ref triangles, t);
        m_mesh.vertices = vertices;
        m_mesh.colors = colors;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
        if (m_meshRenderer != null && m_meshRenderer.sharedMaterial != null)
        {
            // Queue 4000 (Overlay) draws after 3000 (Transparent); writing sharedMaterial changes
            // every renderer that uses this material.
            m_meshRenderer.sharedMaterial.renderQueue = m_overlay ? 4000 : 3000;
        }
    }

    /// <summary>
    /// Keeps the pixel sizes while the camera moves and checks the clicks on the line.
    /// </summary>
    public void LateUpdate()
    {
        if (!m_isShown)
        {
            return;
        }
        // Rebuilt each frame because the pixel sizes depend on the current camera distance and the
        // endpoints may have changed.
        Refresh();
        if (OnClick != null && Input.GetMouseButtonDown(0) && IsUnderMouse())
        {
            OnClick();
        }
    }

    private void OnGUI()
    {
        if (!m_isShown || !m_showLabel || string.IsNullOrEmpty(m_label))
        {
            return;
        }
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }
        Vector3 screenPoint = camera.WorldToScreenPoint(0.5f * (m_start + m_end));
        if (screenPoint.z <= 0f)
        {
            return;
        }
        Color previousColor = GUI.color;
        GUI.color = m_labelColor;
        // A 100 by 20 pixel box centred on the midpoint; GUI y runs downward, hence Screen.height
        // minus the screen y.
        GUI.Label(new Rect(screenPoint.x - 50f, Screen.height - screenPoint.y - 10f, 100f, 20f), m_label);
        GUI.color = previousColor;
    }

    private bool IsUnderMouse()
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return false;
        }
        Vector3 a = camera.WorldToScreenPoint(m_start);
        Vector3 b = camera.WorldToScreenPoint(m_end);
        if (a.z <= 0f || b.z <= 0f)
        {
            return false;
        }
        Vector2 mouse = Input.mousePosition;
        Vector2 ab = new Vector2(b.x - a.x, b.y - a.y);
        Vector2 am = new Vector2(mouse.x - a.x, mouse.y - a.y);
        // t is the mouse's projection on the segment clamped to 0 at a and 1 at b; a zero-length
        // segment uses a itself.
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(am, ab) / ab.sqrMagnitude) : 0f;
        Vector2 closest = new Vector2(a.x, a.y) + t * ab;
        // The tolerance adds half the arrow width, 6 + 5 = 11 pixels with the defaults, so clicks
        // on the heads count too.
        return (mouse - closest).magnitude <= m_clickPixelThreshold + 0.5f * m_arrowWidth;
    }

    private float WorldUnitsPerPixel(Vector3 position)
    {
        Camera camera = Camera.main;
        if (camera == null || Screen.height <= 0)
        {
            return 0.001f;
        }
        if (camera.orthographic)
        {
            // Orthographic: the view height 2·orthographicSize spans the screen height at any
            // distance.
            return 2f * camera.orthographicSize / Screen.height;
        }
        // Depth along the view axis rather than straight distance, clamped to the near plane so
        // points behind the camera still give a positive size.
        float distance = Mathf.Max(Vector3.Dot(position - camera.transform.position, camera.transform.forward), camera.nearClipPlane);
        return 2f * distance * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad) / Screen.height;
    }

    private void OnDestroy()
    {
        if (m_mesh != null)
        {
            // A mesh made with new Mesh() is not freed along with the game object, so it is
            // destroyed here.
            Destroy(m_mesh);
        }
    }
}
