using UnityEngine;
using LORREDOR.Collision;
using LORREDOR.Utils;
using static LORREDOR.Utils.MathUtils;

/// <summary>
/// Base for colliders handled by the custom collision system; subclasses supply the bounds, the ray
/// and sphere casts, and the bounds refresh.
/// </summary>
public abstract class CustomCollider : MonoBehaviour {

    public bool m_isInNodeHierarchy = true;

    protected Transform m_transform;
    protected static CollisionManager m_collisionManager;

    public Transform Transform {
        get {
            return m_transform;
        }
    }
    
    public abstract AABB AABB {
        get;
    }

    // Protected funcs

    protected virtual void Awake() {
        // Cached once in Awake so casts and bounds queries reuse it.
        m_transform = transform;
    }

    protected virtual void Start() {
        // Looked up in Start rather than Awake, then shared through the static field by every
        // collider.
        if(m_collisionManager == null) {
            m_collisionManager = CollisionManager.GetInstance();
        }

        // Only colliders outside the node hierarchy are registered one by one with the manager.
        if(!m_isInNodeHierarchy) {
            m_collisionManager.AddMiscCollider(this);
        }
    }

    private void OnDestroy() {
        // Remove this collider from the collision manager when it is destroyed
        m_collisionManager.RemoveMiscCollider(this);
    }

    public abstract bool RayCast(Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask);
    public abstract bool SphereCast(Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask);
    
    // Update the colliders bounds if necessary (e.g. if the mesh has been replaced or updated)
    public abstract void UpdateBounds();
}
