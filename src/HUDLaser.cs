using LORREDOR.Displayer.Layers;
using UnityEngine;

/// <summary>
/// Laser measure: from a point of a surface, along the surface normal, up to the first pickable object hit.
/// Shows the line and its length; follows the node it is attached to.
/// </summary>
public class HUDLaser : MonoBehaviour
{
    private Transform m_transform;
    private Vector3 m_localStart;
    private Vector3 m_localNormal;
    private HUDArrowLineRenderer m_lineRenderer;

    /// <summary>
    /// Length of the laser (0 if it hits nothing)
    /// </summary>
    public float Length { get; private set; }

    /// <summary>
    /// Creates a laser starting at the world position start, along the world direction startNormal, attached to parent.
    /// </summary>
    public static HUDLaser Create(Transform parent, Vector3 start, Vector3 startNormal)
    {
        GameObject go = new GameObject("laser");
        go.layer = LayerDefines.ruler;
        Transform goTransform = go.transform;
        goTransform.parent = parent;
        goTransform.position = start;
        goTransform.rotation = Quaternion.identity;

        HUDLaser laser = go.AddComponent<HUDLaser>();
        // Kept in the parent's space so the laser follows the parent. It is recomputed from these
        // every frame.
        laser.m_localStart = parent != null ? parent.InverseTransformPoint(start) : start;
        laser.m_localNormal = parent != null ? parent.InverseTransformDirection(startNormal.normalized) : startNormal.normalized;
        // Cast once here so that Length is valid right after Create.
        laser.UpdateLaser();
        return laser;
    }

    private void Awake()
    {
        m_transform = transform;
        gameObject.AddComponent<MeshRenderer>();
        m_lineRenderer = gameObject.AddComponent<HUDArrowLineRenderer>();
        m_lineRenderer.m_arrowType = ArrowType.Single;
        GraphicsManager graphicsManager = GraphicsManager.GetInstance();
        if (graphicsManager != null)
        {
            m_lineRenderer.m_arrowColor = graphicsManager.m_rulerArrowColor;
            m_lineRenderer.m_lineColor = graphicsManager.m_rulerLineColor;
            m_lineRenderer.m_labelColor = graphicsManager.m_rulerLabelColor;
        }
    }

    private void LateUpdate()
    {
        UpdateLaser();
    }

    /// <summary>
    /// Casts the laser again from its attach point and refreshes the line and its label.
    /// </summary>
    public void UpdateLaser()
    {
        Transform parent = m_transform.parent;
        Vector3 start = parent != null ? parent.TransformPoint(m_localStart) : m_localStart;
        // Without a parent, m_localNormal was already normalised in Create.
        Vector3 direction = parent != null ? parent.TransformDirection(m_localNormal).normalized : m_localNormal;

        CustomRaycastHit hit;
        // start slightly off the surface so that the laser does not hit its own start point
        Ray ray = new Ray(start + 0.001f * direction, direction);
        if (CollisionManager.GetInstance() != null
            && CollisionManager.GetInstance().RayCast(ray, out hit, float.PositiveInfinity, LayerDefines.allPickablesMask))
        {
            // Adds back the start offset so the length is measured from the surface point.
            Length = hit.distance + 0.001f;
            m_lineRenderer.m_start = start;
            m_lineRenderer.m_end = start + Length * direction;
            // The heads lie in the horizontal plane unless the laser is nearly vertical (|y| ≥
            // 0.9). There the up normal would be almost parallel to the line, so forward is used.
            m_lineRenderer.normal = Mathf.Abs(direction.y) < 0.9f ? Vector3.up : Vector3.forward;
            m_lineRenderer.SetLabel(HUDRuler.FormatMeasure(Length));
            m_lineRenderer.Show();
        }
        else
        {
            Length = 0f;
            m_lineRenderer.Hide();
        }
    }
}
