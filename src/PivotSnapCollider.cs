using UnityEngine;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;

/***************************************
 * @brief   Snaps an effector node's position to the
 *              snapping node. You can specify
 *              specific transforms to snap to with
 *              AddSnapTransform() so the pivot gets snapped to a
 *              specific transform of the node,
 *              rather than just its transform.
 */

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/PivotSnapCollider")]
public class PivotSnapCollider : SnapCollider
{
    /***************************************
     * @brief   Public Declarations.
     */

    public System.Collections.Generic.List<Transform> m_snapTransforms;

    /***************************************
     * @function    AddSnapTransform ()
     * @param Transform         Snapping transform.
     * @brief       Allows pivot snap collider
     *                  to snap to specific child
     *                  transforms rather than just
     *                  its transform.
     */

    public void AddSnapTransform(Transform snapTransform)
    {
        // The list is created on first use.
        if (m_snapTransforms == null)
        {
            m_snapTransforms = new System.Collections.Generic.List<Transform>();
        }

        m_snapTransforms.Add(snapTransform);
    }

    /***************************************
     * @function    TrySnapInternal ()
     * @brief       Snaps effector to this collider.
     */

    protected void TrySnapInternal(Node effector)
    {
        // Without snap transforms the collider's own transform is the target. Position is set last
        // and directly, so the effector's pivot, not its anchor, lands on it.
        Transform snapTransform = m_transform;
        
        // Find closest snap transform
        if(m_snapTransforms != null && m_snapTransforms.Count > 0)
        {
            Vector3 effectorPos = effector.GetAnchor();
            // Squared distances keep the same order without a square root; with equal distances
            // the first transform in the list wins.
            float shortestDist = Mathf.Infinity;

            for(int ind = 0; ind < m_snapTransforms.Count; ind++)
            {
                Transform t = m_snapTransforms[ind];
                float sqrMag = (effectorPos - t.position).sqrMagnitude;
                if (sqrMag < shortestDist)
                {
                    shortestDist = sqrMag;
                    snapTransform = t;
                }
            }
        }
       
        // Set rotation
        Vector3 refUp = snapTransform.up;
        Vector3 effUp = effector.Transform.up;

        if (Vector3.Dot(refUp, effUp) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effUp, refUp);
            Vector3 cross = Vector3.Cross(effUp, refUp).normalized;

            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            // Near-opposite up vectors give no usable cross axis, so flip half a turn about the
            // target's right.
            effector.Transform.Rotate(snapTransform.right, 180.0f, Space.World);
        }

        // Up is aligned first; the right-alignment axis then lies along up, so up stays aligned.
        Vector3 refRight = snapTransform.right;
        Vector3 effR = effector.Transform.right;

        if (Vector3.Dot(refRight, effR) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effR, refRight);
            Vector3 cross = Vector3.Cross(effR, refRight).normalized;

            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            // Flipping about up keeps the up alignment.
            effector.Transform.Rotate(refUp, 180.0f, Space.World);
        }

        // Set position
        effector.Transform.position = snapTransform.position;
    }

    /***************************************
     * @function    TrySnap ()
     * @param Node          Node being snapped.
     * @brief       Snaps to this collider.
     */

    public override bool TrySnap(Node effector)
    {
        bool ret = false;

        // Call item hook
        Item item = effector as Item;
        if (item != null)
        {
            // Snaps when this node's current variant is not a mannequin, or the item has at least
            // one mannequin entry. A missing VisualRepresentation makes that side false.
            if (this.Node.VisualRepresentation?.CurrentVariant.IsMannequin == false || item.VisualRepresentation?.Mannequin?.Count > 0)
            {
                TrySnapInternal(effector);
                ret = true;
            }
            
            // The hook runs even when no snap happened; the return value reports whether one did.
            item.OnDropPivotSnap(Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n", this);
        }

        return ret;
    }
}
