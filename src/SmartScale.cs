
/// <summary>
/// Make the gameobject's mesh on which this component is added on "smart-scalable". (i.e.
/// upside and downside borders aren't linear scaling).
/// </summary>
[UnityEngine.ExecuteInEditMode] // Only used to display borders in the editor.
public class SmartScale : NodeReferrer
{
    /// <summary>
    /// Defines the minimum border for the three axes (preserve from the scale) for borders
    /// transformations.
    /// Keep these at zero to preserve all mesh.
    /// </summary>
    public UnityEngine.Vector3 m_borderMin;

    /// <summary>
    /// Defines the maximum border for the three axes (preserve from the scale) for borders
    /// transformations.
    /// Keep these at zero to preserve all mesh.
    /// </summary>
    public UnityEngine.Vector3 m_borderMax;

    private UnityEngine.MeshFilter m_meshFilter;
    private UnityEngine.Mesh m_mesh; // Vertices currently used by the renderer.
    private UnityEngine.Vector3[] m_vertices; // Vertices of the mesh (origin).
    /// <summary>
    /// True when the mesh found in Awake already carries the name Start gives its per-object copy,
    /// meaning its vertices were already inverse-scaled by Refresh and must be restored before
    /// being kept as the origin.
    /// </summary>
    private bool m_applyInverseTransform;
    /// <summary>
    /// Lossy scale read in Awake, used only to undo that earlier deformation in Start.
    /// </summary>
    private UnityEngine.Vector3 m_startScale = UnityEngine.Vector3.one;

    public override void Awake()
    {
        base.Awake();

        m_meshFilter = gameObject.GetComponent<UnityEngine.MeshFilter>();

        if (m_meshFilter == null || m_meshFilter.sharedMesh == null)
        {
            UnityEngine.Debug.LogError("Unable to add SmartScale component on an object without any mesh filter or mesh!\n");
            UnityEngine.Object.Destroy(this);
            return;
        }

        m_applyInverseTransform = m_meshFilter.sharedMesh.name.Equals("_smartScaleMesh");
        m_startScale = transform.lossyScale;
    }

    public override void Start()
    {
        base.Start();

        // Reading mesh gives this object its own copy of the shared mesh, so the deformation does
        // not reach other objects using the same asset; the rename is what Awake tests on a later
        // run.
        m_mesh = m_meshFilter.mesh;
        m_mesh.name = "_smartScaleMesh";
        m_vertices = new UnityEngine.Vector3[m_mesh.vertexCount];
        // m_vertices keeps the undeformed positions, and every Refresh starts from them, so
        // repeated scale changes never compound.
        m_mesh.vertices.CopyTo(m_vertices, 0);
        
        if (m_applyInverseTransform)
        {
            // Source and destination are the same array, which works because each vertex is read
            // before being overwritten. Multiplying by the old scale reverses Refresh's inverse
            // scaling, e.g. a border offset of 0.05 at scale 2 becomes 0.1 again.
            UpdateVertices(m_vertices, m_vertices, m_mesh.bounds.min, m_mesh.bounds.max, m_startScale);
        }

        Refresh();

        if (Node != null)
        {
            // Refresh runs again whenever the node reports a new asset scale, and re-reads
            // lossyScale each time.
            Node.AddOnSetAssetScaleCallback(Refresh);
        }
    }

    /// <summary>
    /// Per axis, a vertex within m_borderMin of the minimum bound or within m_borderMax of the
    /// maximum bound has its distance to that bound multiplied by scale; vertices between the two
    /// zones are copied unchanged. Thresholds are tested against the source positions in local
    /// units, and the minimum test comes first, so a vertex inside both zones is treated as a
    /// minimum-border vertex.
    /// </summary>
    private void UpdateVertices(
        UnityEngine.Vector3[] srcVertices,
        UnityEngine.Vector3[] dstVertices,
        UnityEngine.Vector3 minBounds,
        UnityEngine.Vector3 maxBounds,
        UnityEngine.Vector3 scale)
    {
        for (int i = 0; i < srcVertices.Length; ++i)
        {
            UnityEngine.Vector3 v = srcVertices[i];

            if (v.x < minBounds.x + m_borderMin.x)
            {
                // Example: min.x = -1, m_borderMin.x = 0.2, v.x = -0.9 and scale.x = 0.5 give -1 +
                // 0.1 * 0.5 = -0.95; a vertex exactly on the bound keeps its position.
                v.x = minBounds.x + ((v.x - minBounds.x) * scale.x);
            }
            else if (v.x > maxBounds.x - m_borderMax.x)
            {
                v.x = maxBounds.x + ((v.x - maxBounds.x) * scale.x);
            }

            if (v.y < minBounds.y + m_borderMin.y)
            {
                v.y = minBounds.y + ((v.y - minBounds.y) * scale.y);
            }
            else if (v.y > maxBounds.y - m_borderMax.y)
            {
                v.y = maxBounds.y + ((v.y - maxBounds.y) * scale.y);
            }

            if (v.z < minBounds.z + m_borderMin.z)
            {
                v.z = minBounds.z + ((v.z - minBounds.z) * scale.z);
            }
            else if (v.z > maxBounds.z - m_borderMax.z)
            {
                v.z = maxBounds.z + ((v.z - maxBounds.z) * scale.z);
            }

            // Every index below srcVertices.Length is written, so dstVertices needs at least that
            // length.
            dstVertices[i] = v;
        }
    }

    private void Refresh()
    {
        // Bounds come from the current, possibly deformed mesh; vertices lying on a bound have
        // zero offset and are not moved by UpdateVertices.
        UnityEngine.Bounds bounds = m_mesh.bounds;
        // The returned array serves only as a buffer of the right length; UpdateVertices
        // overwrites all of it from m_vertices.
        UnityEngine.Vector3[] vertices = m_mesh.vertices;
        UnityEngine.Vector3 lossyScale = transform.lossyScale;
        // With lossyScale.x = 2, a border offset of 0.1 becomes 0.05 locally and 0.1 again in
        // world space, so borders keep their unscaled size while the middle stretches.
        UnityEngine.Vector3 invScale = new UnityEngine.Vector3(1.0f / lossyScale.x, 1.0f / lossyScale.y, 1.0f / lossyScale.z);

        UpdateVertices(m_vertices, vertices, bounds.min, bounds.max, invScale);
        m_mesh.vertices = vertices;
        // Bounds are recomputed so they match the moved vertices.
        m_mesh.RecalculateBounds();
    }

    /// <summary>
    /// For each axis with a positive border, draws a red rectangle across the mesh bounds at the
    /// plane where that border zone ends.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        UnityEngine.Gizmos.color = UnityEngine.Color.red;

        UnityEngine.Bounds bounds = m_mesh.bounds;
        UnityEngine.Vector3 v1, v2, v3, v4;

        if (m_borderMin.x > 0.0f)
        {
            // The border is divided by the scale because Refresh shrinks border offsets by the
            // inverse scale, so in the deformed mesh the zone ends at min + border / scale.
            float x = m_borderMin.x / transform.localScale.x;
            // The four corners span the other two axes at their bounds, listed in order around the
            // rectangle, and are converted to world space.
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x + x, bounds.min.y, bounds.min.z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x + x, bounds.max.y, bounds.min.z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x + x, bounds.max.y, bounds.max.z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x + x, bounds.min.y, bounds.max.z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }

        if (m_borderMax.x > 0.0f)
        {
            // Negative offset: the maximum border is measured inward from the maximum bound.
            float x = -m_borderMax.x / transform.localScale.x;
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x + x, bounds.min.y, bounds.min.z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x + x, bounds.max.y, bounds.min.z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x + x, bounds.max.y, bounds.max.z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x + x, bounds.min.y, bounds.max.z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }

        if (m_borderMin.y > 0.0f)
        {
            float y = m_borderMin.y / transform.localScale.y;
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.min.y + y, bounds.min.z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.min.y + y, bounds.min.z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.min.y + y, bounds.max.z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.min.y + y, bounds.max.z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }

        if (m_borderMax.y > 0.0f)
        {
            float y = -m_borderMax.y / transform.localScale.y;
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.max.y + y, bounds.min.z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.max.y + y, bounds.min.z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.max.y + y, bounds.max.z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.max.y + y, bounds.max.z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }

        if (m_borderMin.z > 0.0f)
        {
            float z = m_borderMin.z / transform.localScale.z;
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.min.y, bounds.min.z + z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.max.y, bounds.min.z + z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.max.y, bounds.min.z + z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.min.y, bounds.min.z + z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }

        if (m_borderMax.z > 0.0f)
        {
            float z = -m_borderMax.z / transform.localScale.z;
            v1 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.min.y, bounds.max.z + z));
            v2 = transform.TransformPoint(new UnityEngine.Vector3(bounds.min.x, bounds.max.y, bounds.max.z + z));
            v3 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.max.y, bounds.max.z + z));
            v4 = transform.TransformPoint(new UnityEngine.Vector3(bounds.max.x, bounds.min.y, bounds.max.z + z));
            DrawGizmoDrawRectangle(v1, v2, v3, v4);
        }
    }

    /// <summary>
    /// Connects v1 to v4 and back to v1, so the corners must be passed in order around the
    /// rectangle.
    /// </summary>
    private void DrawGizmoDrawRectangle(UnityEngine.Vector3 v1, UnityEngine.Vector3 v2, UnityEngine.Vector3 v3, UnityEngine.Vector3 v4)
    {
        UnityEngine.Gizmos.DrawLine(v1, v2);
        UnityEngine.Gizmos.DrawLine(v2, v3);
        UnityEngine.Gizmos.DrawLine(v3, v4);
        UnityEngine.Gizmos.DrawLine(v4, v1);
    }
}
