/*
 * Turns a loaded blister item toward the camera around its own up axis, but only when its first
 * node object's mesh name carries the billboard marker. OnLoaded makes that choice and caches the
 * camera transform that Update then reads every frame; in every other case the component switches
 * itself off.
 */
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/BlisterItem")]
/// <summary>
/// This class contains user or generated content
/// 
/// In this case, contains information from blister
/// </summary>
public class BlisterItem : Item
{
    private bool m_billboard = false;
    private Transform m_cameraTransform;

    public void Update()
    {
        /// BILLBOARD
        if (m_billboard)
        {
            Vector3 cameraForward = m_cameraTransform.forward;
            Vector3 nodeUp = Transform.up;
            Vector3 nodeForward = Transform.forward;
            // Removes the part of the camera forward that lies along the node's up, so the turn
            // below is purely around that axis and the item never tilts.
            cameraForward = cameraForward - Vector3.Dot(cameraForward, nodeUp) * nodeUp;
            // When the camera looks straight along the node's up, this leaves a near-zero vector
            // that cannot be normalized, so that frame is skipped.
            if (cameraForward.sqrMagnitude > Mathf.Epsilon)
            {
                cameraForward.Normalize();
                float angle = Vector3.Angle(nodeForward, cameraForward);

                Vector3 normal = Vector3.Cross(nodeForward, cameraForward);

                if (Mathf.Abs(angle) > Mathf.Epsilon)
                {
                    Transform.Rotate(normal, angle, Space.World);
                }
            }
        }
    }

    public override void OnLoaded(bool success)
    {
        if (NodeObjects.Count > 0)
        {
            Pickable pickable = NodeObjects[0] as Pickable;

            if (pickable != null)
            {
                MeshFilter mesh = pickable.GetComponent<MeshFilter>();
                if (mesh != null && mesh.sharedMesh.name.Contains("_bl"))
                {
                    m_billboard = true;
                    m_cameraTransform = CameraController.Main.Transform;
                }
                else
                {
                    // Switching the component off stops Update from running. A missing MeshFilter
                    // also lands here, while a null Pickable leaves the component as it is.
                    enabled = false;
                }
            }
        }
        else
        {
            Logger.LogError("Blister item : " + m_id + " has no node objects. Unable to fully intialize it\n", this);
        }
        base.OnLoaded(success);
    }

    public override bool CanHaveBlisterBehaviour { get { return true; } }
}
