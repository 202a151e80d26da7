/*
 * Item that refuses blister behaviour and, on drop, turns itself so that its local forward points
 * where world up projects onto its local XZ plane.
 */
using UnityEngine;

public class VisualItem : Item
{
    public override bool CanHaveBlisterBehaviour
    {
        get { return false; }
    }

    public override void OnDrop(Node receiver)
    {
        Vector3 localYAxis = m_transform.InverseTransformDirection(Vector3.up);
        Vector3 localComponentYinPlaneXZ = localYAxis - localYAxis.y * Vector3.up;

        // The projection is larger than 0.5 squared only when the local up axis is tilted more
        // than 45 degrees from world up; exactly opposite vectors have no cross product, so they
        // get a 180-degree turn.
        if (localComponentYinPlaneXZ.sqrMagnitude > 0.5f)
        {
            localComponentYinPlaneXZ.Normalize();
            Vector3 reference = Vector3.forward;

            if (Vector3.Dot(reference, localComponentYinPlaneXZ) > -1.0f + LORREDOR.Utils.MathUtils.dotEpsilon)
            {
                float angle = Vector3.Angle(reference, localComponentYinPlaneXZ);
                Vector3 rotationAxis = Vector3.Cross(reference, localComponentYinPlaneXZ);
                Transform.Rotate(rotationAxis, angle, Space.Self);
            }
            else
            {
                Transform.Rotate(Vector3.up, 180.0f, Space.Self);
            }
        }
    }
}
