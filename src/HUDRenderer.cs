/*
 * On Awake, sets up a mesh filter and a mesh renderer, reusing any already on the object. It gives
 * them a fresh empty mesh for the subclass to fill and a material of this component's own, whose
 * color follows the Color property. OnDestroy frees that mesh and material.
 */
using UnityEngine;

/// <summary>
/// Base of the HUD renderers: a mesh (built by the subclass) drawn with its own unlit material on the HUD layer.
/// </summary>
public abstract class HUDRenderer : MonoBehaviour
{
    protected Transform m_transform;
    protected Mesh m_mesh;
    protected MeshFilter m_meshFilter;
    protected MeshRenderer m_meshRenderer;
    protected Material m_material;

    /// <summary>
    /// Kept apart from the material so that a color set before Awake is applied when the material
    /// is created.
    /// </summary>
    private Color m_color = Color.white;

    public Color Color
    {
        get { return m_color; }
        set
        {
            m_color = value;
            if (m_material != null)
            {
                m_material.color = m_color;
            }
        }
    }

    public bool IsEnabled
    {
        get { return m_meshRenderer != null && m_meshRenderer.enabled; }
        set
        {
            if (m_meshRenderer != null)
            {
                m_meshRenderer.enabled = value;
            }
        }
    }

    public Material Material
    {
        get { return m_material; }
    }

    public Transform Transform
    {
        get { return m_transform; }
    }

    public Mesh Mesh
    {
        get { return m_mesh; }
    }

    protected virtual void Awake()
    {
        m_transform = transform;

        m_meshFilter = GetComponent<MeshFilter>();
        if (m_meshFilter == null)
        {
            m_meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        // Each instance gets its own mesh, named after the game object, which subclasses rebuild
        // in place.
        m_mesh = new Mesh();
        m_mesh.name = name;
        m_meshFilter.mesh = m_mesh;

        m_meshRenderer = GetComponent<MeshRenderer>();
        if (m_meshRenderer == null)
        {
            m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        GraphicsManager graphicsManager = GraphicsManager.GetInstance();
        Shader shader = graphicsManager != null ? graphicsManager.m_selfIllumShader : null;
        // A material already on the renderer is copied, so changing this color leaves other users
        // of that material untouched; otherwise the graphics manager's self-illuminating shader is
        // used.
        m_material = m_meshRenderer.sharedMaterial != null ? new Material(m_meshRenderer.sharedMaterial) : new Material(shader);
        m_material.color = m_color;
        m_meshRenderer.sharedMaterial = m_material;
    }

    protected virtual void OnDestroy()
    {
        if (m_mesh != null)
        {
            Destroy(m_mesh);
        }
        if (m_material != null)
        {
            Destroy(m_material);
        }
    }
}
