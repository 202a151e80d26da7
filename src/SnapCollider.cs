/*
 * Base class for snap colliders. Awake moves the object onto the snap-collider layer and caches
 * the transform that subclasses read in TrySnap.
 */
using UnityEngine;
using UnityEngine.Events;


/***************************************
 * @class   SnapCollider
 * @brief   Determines relationship between
 *              MouseTarget and SnapCollider.
 */

public abstract class SnapCollider : NodeReferrer
{
    protected Transform m_transform;

    public abstract bool TrySnap(Node effector);

    public override void Awake()
    {
        base.Awake();
        this.gameObject.layer = LORREDOR.Displayer.Layers.LayerDefines.snapCollider;
        
        m_transform = transform;
    }
}
