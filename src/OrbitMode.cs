/*
 * Orbits the camera around the scene point that was under the mouse when the mode started. Enable
 * stores that point, the camera's offset from it and the camera's rotation. Each Update rebuilds
 * rotation and position from those base values plus the accumulated mouse angles, then draws an
 * axis marker at the center.
 */
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using UnityEngine;

/// <summary>
/// Represents the "orbit" camera mode
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/Orbit camera mode")]
public class OrbitCameraMode : CameraMode
{
    public float m_pitchSensitivity = 1.0f;
    public float m_yawSensitivity = 1.0f;
    public float m_pitchAngleLowerBound = 120.0f;
    public float m_pitchAngleUpperBound = 2.0f;

    private float m_pitchRotAngle;
    private float m_yawRotAngle;
    private Vector3 m_orbitWorldCenter = Vector3.zero;
    private Vector3 m_orbitCenterToCameraBasePosition = Vector3.one;
    private Quaternion m_cameraBaseRotation = Quaternion.identity;

    /// <summary>
    /// <see cref="CameraMode.Enable"/>
    /// </summary>
    public override void Enable()
    {
        PickInfo pickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

        // The mode is enabled only when the cursor is over a collider; otherwise it stays off.
        if (pickInfo.collider != null)
        {
            m_orbitWorldCenter = pickInfo.pickPoint;

            m_orbitCenterToCameraBasePosition = m_transform.position - m_orbitWorldCenter;
            m_pitchRotAngle = 0.0f;
            m_yawRotAngle = 0.0f;

            m_cameraBaseRotation = m_transform.rotation;

            base.Enable();
        }
    }

    /// <summary>
    /// <see cref="CameraMode.Disable"/>
    /// </summary>
    public override void Disable()
    {
        base.Disable();
    }

    protected override void Update()
    {
        // There is nothing to orbit when the camera sits on the center.
        if (m_orbitCenterToCameraBasePosition.sqrMagnitude <= Mathf.Epsilon)
            return;

        m_yawRotAngle += m_yawSensitivity * UnityEngine.Input.GetAxis("Mouse X");
        m_pitchRotAngle += m_pitchSensitivity * UnityEngine.Input.GetAxis("Mouse Y");

        // The rotation is reset to the base each frame and the whole accumulated angle is applied,
        // so error does not build up from frame to frame.
        m_transform.rotation = m_cameraBaseRotation;
        // The angle is 0 when looking straight down, 90 when level and 180 when looking straight
        // up. Pitch is clamped so that angle minus pitch stays between the upper bound (2) and the
        // lower bound (120); for example, a base of 60 with a pitch of 70 is cut to 58.
        float angle = Vector3.Angle(-m_transform.forward, Vector3.up);
        if (angle - m_pitchRotAngle <= m_pitchAngleUpperBound)
            m_pitchRotAngle = angle - m_pitchAngleUpperBound;
        if (angle - m_pitchRotAngle >= m_pitchAngleLowerBound)
            m_pitchRotAngle = angle - m_pitchAngleLowerBound;

        m_transform.Rotate(m_transform.right, m_pitchRotAngle, Space.World);
        m_transform.Rotate(Vector3.up, m_yawRotAngle, Space.World);

        Quaternion cameraOrientationQuat = Quaternion.AngleAxis(m_pitchRotAngle, m_transform.right) * Quaternion.AngleAxis(m_yawRotAngle, Vector3.up);
        Quaternion cameraPositionQuat = new Quaternion(m_orbitCenterToCameraBasePosition.x, m_orbitCenterToCameraBasePosition.y, m_orbitCenterToCameraBasePosition.z, 0.0f);
        // Rotates the base offset by the same rotation as q·v·q⁻¹, treating the offset as a pure
        // quaternion.
        cameraPositionQuat = cameraOrientationQuat * cameraPositionQuat * Quaternion.Inverse(cameraOrientationQuat);
        Vector3 newPos = new Vector3(cameraPositionQuat.x, cameraPositionQuat.y, cameraPositionQuat.z);

        m_transform.position = newPos + m_orbitWorldCenter;

        // The depth of the center along the view, times 0.001 over the near clip distance, so the
        // marker keeps about the same size on screen.
        float lineLength = Vector3.Dot(m_orbitWorldCenter - m_transform.position, m_transform.forward) * (0.001f / m_cameraController.Camera.nearClipPlane);
        DrawUtils.DrawAxis(m_orbitWorldCenter, lineLength, true);
    }
}
