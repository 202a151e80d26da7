/*
 * Moves the camera toward or away from the scene point that was under the mouse at enable time,
 * driven by vertical mouse motion. The step is a fraction of the distance to that point, capped at
 * the controller's maximum. An axis marker is drawn at the point after each move.
 */
using UnityEngine;
using Zenject;

using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR.Displayer.Items.Model;

/// <summary>
/// Represents the camera mode used to zoom
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/Zoom camera mode")]
public class ZoomCameraMode : CameraMode
{
    public float m_zoomSensitivity = 1.0f;
    private Vector3 m_zoomTarget = Vector3.zero;
    private float m_maxZoomDelta = 2.0f;
    private bool m_zoomTargetValid;

    /// <summary>
    /// <see cref="CameraMode.Enable"/>
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        PickInfo pickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();
        // With nothing picked, Update does nothing.
        if (pickInfo.collider != null)
        {
            m_zoomTargetValid = true;
            m_zoomTarget = pickInfo.pickPoint;
        }
        else
        {
            m_zoomTargetValid = false;
        }

        // The camera controller must be a GuidelineCameraController, or the cast throws.
        m_maxZoomDelta = ((GuidelineCameraController)(object)m_cameraController).m_maxZoomDelta;
    }

    protected override void Update()
    {
        if (m_zoomTargetValid)
        {
            float zoomAxis = UnityEngine.Input.GetAxis("Mouse Y");
            Vector3 transformPos = m_transform.position;
            Vector3 zoomTargetDir = m_zoomTarget - transformPos;
            // The step scales with the remaining distance, so zooming slows as the camera nears
            // the target.
            Vector3 zoomDelta = zoomAxis * m_zoomSensitivity * zoomTargetDir;
            // For example, a target 10 units away with axis 0.5 and sensitivity 1 gives 5, which
            // is cut to 2.
            zoomDelta = Mathf.Min(zoomDelta.magnitude, m_maxZoomDelta) * zoomDelta.normalized;

            Vector3 forward = m_transform.forward;
            // Moving in is allowed only while the target stays beyond the near clip plane after
            // the step; moving out (negative axis) is always allowed.
            if (Vector3.Dot(zoomTargetDir - zoomDelta - m_cameraController.Camera.nearClipPlane * forward, forward) > 0 || zoomAxis < 0.0f)
            {
                m_transform.Translate(zoomDelta, Space.World);

                float lineLength = Vector3.Dot(m_zoomTarget - m_transform.position, m_transform.forward) * (0.001f / m_cameraController.Camera.nearClipPlane);
                DrawUtils.DrawAxis(m_zoomTarget, lineLength, true);
            }
        }
    }
}
