/*
 * Generates box-projected UVs on the object's own mesh copy so its main texture tiles at a set
 * world size however the object is scaled. Start sets the texture to repeat and, only when a Node
 * exists, registers Refresh as its asset-scale callback and runs it once; Refresh rebuilds every
 * UV through BoxMapping.
 */
using UnityEngine;
using LORREDOR.UI.Interface;

/// <summary>
/// Make gameobject's mesh texture repeat while preserving scale and rotations.
/// This script doesn't compute origin and uv originally provided by the FBX material.
/// </summary>
public class SmartUvMapping : NodeReferrer
{
    private UnityEngine.Mesh m_mesh;
    public UnityEngine.Vector3 m_uvSize = UnityEngine.Vector3.one;

    public override void Awake()
    {
        base.Awake();

        UnityEngine.MeshFilter meshFilter = gameObject.GetComponent<UnityEngine.MeshFilter>();

        if (meshFilter == null || meshFilter.sharedMesh == null)
        {
            UnityEngine.Debug.LogError("Unable to add SmartUvMapping component on an object without any mesh filter or mesh!\n");
            UnityEngine.Object.Destroy(this);
            return;
        }

        m_mesh = meshFilter.mesh;
    }

    public override void Start()
    {
        base.Start();

        UnityEngine.MeshRenderer r = gameObject.GetComponent<UnityEngine.MeshRenderer>();

        // UVs from Refresh go well beyond 0..1, so the texture must repeat to tile.
        if (r?.material?.mainTexture)
        {
            if (r.material.mainTexture.wrapMode != UnityEngine.TextureWrapMode.Repeat)
            {
                r.material.mainTexture.wrapMode = UnityEngine.TextureWrapMode.Repeat;
            }
        }
        
        if (Node != null)
        {
            Node.AddOnSetAssetScaleCallback(Refresh);
            Refresh();
        }
    }

    private void Refresh()
    {
        UnityEngine.Vector3[] vertices = m_mesh.vertices;
        UnityEngine.Vector3[] normals = m_mesh.normals;
        UnityEngine.Vector2[] uvs = new UnityEngine.Vector2[m_mesh.vertexCount];
        UnityEngine.Vector3 scale = transform.lossyScale;
        // Example: lossyScale.x = 4 and m_uvSize.x = 2 give s.x = 2, so a vertex at local x = 0.5
        // gets coordinate 1, one repeat per 2 world units.
        UnityEngine.Vector3 s = new UnityEngine.Vector3(scale.x / m_uvSize.x, scale.y / m_uvSize.y, scale.z / m_uvSize.z);

        for (int i = 0; i < m_mesh.vertexCount; ++i)
        {
            uvs[i] = BoxMapping(vertices[i], normals[i], s);
        }

        m_mesh.uv = uvs;
    }
    
    private UnityEngine.Vector2 BoxMapping(UnityEngine.Vector3 position, UnityEngine.Vector3 normal, UnityEngine.Vector3 s)
    {
        // Squaring the components picks the dominant normal axis whatever its sign; ties favour x,
        // then y, and the position is projected on the plane facing that axis.
        UnityEngine.Vector3 n = UnityEngine.Vector3.Scale(normal, normal);
        
        if (n.x >= UnityEngine.Mathf.Max(n.y, n.z))
        {
            return new UnityEngine.Vector2(s.z * position.z, s.y * position.y);
        }

        if (n.y >= UnityEngine.Mathf.Max(n.x, n.z))
        {
            return new UnityEngine.Vector2(s.x * position.x, s.z * position.z);
        }

        return new UnityEngine.Vector2(s.x * position.x, s.y * position.y);
    }
}
