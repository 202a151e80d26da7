/*
 * Draws a HUD sphere by putting the shared mesh of AssetManager's sphere object into this
 * renderer's mesh filter at Awake; setting Radius scales the transform uniformly by that radius.
 */
using UnityEngine;

/// <summary>
/// Rendu pour les sphères.
/// </summary>
public class HUDSphereRenderer : HUDRenderer
{
    private float m_radius;
    public float Radius
    {
        get
        {
            return m_radius;
        }
        set
        {
            m_radius = value;
            m_transform.localScale = m_radius * Vector3.one;
        }
    }
    protected override void Awake()
    {
        base.Awake();
        GameObject sphere = AssetManager.GetInstance().m_sphere;
        m_mesh = sphere.GetComponent<MeshFilter>().sharedMesh;
        m_meshFilter.mesh = m_mesh;
    }
}
