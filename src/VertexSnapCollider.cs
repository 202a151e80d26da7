/*
 * Snaps a node to the nearest vertex of the collider mesh, tilting its up axis along that vertex's
 * normal and turning its right axis toward this collider's right. Start caches the mesh's vertices
 * and normals. Without a CustomMeshCollider, it instead moves the object to the default layer,
 * unregisters from a PickableBase on the parent, and destroys itself. TrySnap searches every
 * cached vertex in world space by squared distance. With an empty vertex array, it falls back to
 * the collider's position and world up.
 */
using UnityEngine;
using LORREDOR.Displayer.Layers;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/VertexSnapCollider")]
public class VertexSnapCollider : SnapCollider
{
    /// <summary>
    /// Parallel arrays: m_normals[i] is the normal of m_vertices[i].
    /// </summary>
    private Vector3[] m_vertices;
    private Vector3[] m_normals;

    /***************************************
     * @brief   Initialization.
     */
    public override void Start()
    {
        // Cache mesh collider reference
        CustomMeshCollider meshCollider = GetComponent<CustomMeshCollider>();

        // Check for null mesh collider
        if (meshCollider == null)
        {
            Logger.LogError("Unable to find vertex snap mesh collider. Destroying snap collider!\n");
            // m_transform was cached by SnapCollider.Awake. Start here does not call base.Start,
            // so Node is resolved later by its getter.
            Transform parent = m_transform.parent;
            // Takes the object off the snap-collider layer that SnapCollider.Awake assigned.
            this.gameObject.layer = LayerDefines.defaultLayer;

            if (parent != null)
            {
                PickableBase pickBase = parent.GetComponent<PickableBase>();
                if (pickBase != null)
                {
                    pickBase.UnRegisterSnapColliderWithCollider(this);
                }
            }

            Destroy(this);
            return;
        }

        // Cache normals and vertex positions
        Mesh mesh = meshCollider.Mesh;
        m_vertices = mesh.vertices;
        m_normals = mesh.normals;
    }

    /***************************************
     * @brief   Snaps effector item to a
     *              direction along the collider's
     *              normal at a vertex.
     */

    public override bool TrySnap(Node effector)
    {
        // These are the fallback target and normal used when the mesh has no vertices.
        Vector3 vertex = m_transform.position;
        Vector3 normal = Vector3.up;

        if (m_vertices.Length > 0)
        {
            Vector3 effPos = effector.GetAnchor();

            float shortestDist = Mathf.Infinity;
            for (int i = 0; i < m_vertices.Length; i++)
            {
                // Vertices are transformed on every call, so the collider's current pose is used.
                Vector3 v = m_transform.TransformPoint(m_vertices[i]);
                float distSqr = (effPos - v).sqrMagnitude;
                if (distSqr < shortestDist)
                {
                    shortestDist = distSqr;
                    vertex = v;
                    // TransformDirection rotates the normal into world space without applying
                    // scale.
                    normal = m_transform.TransformDirection(m_normals[i]);
                }
            }
        }

        // Rotate Effector's up axis to the normal at the closest vertex
        float angle = Vector3.Angle(effector.Transform.up, normal);
        Vector3 cross = Vector3.Cross(effector.Transform.up, normal).normalized;
        effector.Transform.Rotate(cross, angle, Space.World);

        // Rotate Effector's right axis to this collider's right axis
        Vector3 up = m_transform.right;
        angle = Vector3.Angle(effector.Transform.right, up);
        cross = Vector3.Cross(effector.Transform.right, up).normalized;
        // The position is set after both rotations, so the rotations cannot move the anchor away
        // from the chosen vertex.
        effector.Transform.Rotate(cross, angle, Space.World);

        // Set position
        effector.SetAnchor(vertex);

        // Call item hook
        Item item = effector as Item;
        if (item != null)
        {
            item.OnDropVertexSnap(Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        // The method returns true even when the effector is not an Item.
        return true;
    }
}
