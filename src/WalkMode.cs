/*
 * Moves the camera like a walking person, with arrow keys, mouse look, jump, crouch and gravity,
 * through a CustomCharacterController on the same GameObject. Awake finds the controller and turns
 * its collisions off; Enable turns them on and shows the focal toggle, and Disable reverts both.
 * Each Update turns the view, probes for a floor below, sums key, gravity and jump motion, and
 * passes the result to the controller's Move.
 */
using System;
using UnityEngine;
using Zenject;

using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR.Displayer.Items.Model;

/// <summary>
/// Represents the camera mode used to "walk" in the scene
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/Walk camera mode")]
public class WalkCameraMode : CameraMode
{
    /// <summary>
    /// Negative, so mouse motion tilts the view the opposite way; the bounds are degrees between
    /// the backward axis and world up.
    /// </summary>
    public float m_pitchSensitivity = -3.0f;
    public float m_pitchAngleLowerBound = 178f;
    public float m_pitchAngleUpperBound = 2f;

    public float m_yawSensitivity = 4.0f;

    public float m_walkSpeed = 2.0f;
    public float m_strafeSpeed = 1.5f;

    public LayerMask m_collisionLayers;

    public float m_gravity = 9.81f;
    public float m_jumpSpeed = 20.0f;
    private float m_rayCastVerticalDefaultOffset = 0.1f;
    /// <summary>
    /// Height above the feet where the floor ray starts; it grows while no floor is found.
    /// </summary>
    private float m_rayCastVerticalOffset = 0.1f;
    private bool m_isThereFloorBelow = true;

    /// <summary>
    /// Crouch height; the stand height is overwritten with the controller's current height each
    /// time crouching starts.
    /// </summary>
    private float m_crouchCharacterHeight = 0.7f;
    private float m_standUpCharacterHeight = 1.7f;

    private CustomCharacterController m_characterController;

    private bool m_isJumping;
    private float m_jumpStartTime;

    private bool m_isFlying;
    private float m_flyStartTime;

    private bool m_fovSliderWasVisible;

    private IActivityLogger _activityLogger;

    /// <summary>
    /// Called by Zenject injection to supply the logger used by LogMovementActivity.
    /// </summary>
    [Inject]
    protected void Init(IActivityLogger activityLogger)
    {
        _activityLogger = activityLogger;
    }

    /// <summary>
    /// <see cref="CameraMode.Enable"/>
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        // Remembers the focal toggle state so that Disable can restore it after forcing it on.
        m_fovSliderWasVisible = UIMainController.Instance.GetToggleState(ToggleName.Focal);
        UIMainController.Instance.TriggerToggle(ToggleName.Focal, true);

        if (m_characterController != null)
        {
            m_characterController.DetectCollisions = true;
        }

        m_isThereFloorBelow = true;
        m_isJumping = false;
        m_jumpStartTime = Time.time;
        m_isJumping = false;
        m_flyStartTime = Time.time;
    }

    /// <summary>
    /// <see cref="CameraMode.Disable"/>
    /// </summary>
    public override void Disable()
    {
        // Restores the toggle only while the mode is running, so a second call does not apply a
        // stale state.
        if (!enabled)
            return;

        base.Disable();

        UIMainController.Instance.TriggerToggle(ToggleName.Focal, m_fovSliderWasVisible);

        if (m_characterController != null)
        {
            m_characterController.DetectCollisions = false;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_characterController = GetComponent<CustomCharacterController>();
        if (m_characterController == null)
        {
            Logger.LogError("Unable to find character controller!\n");
            return;
        }

        // Collisions stay off until Enable. Without a controller the mode does nothing, since
        // Update checks for one.
        m_characterController.DetectCollisions = false;
    }

    private void UpdateRotation()
    {
        if (m_cameraController.CameraInput.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left))
        {
            var yawRotAngle = m_yawSensitivity * UnityEngine.Input.GetAxis("Mouse X");
            var pitchRotAngle = m_pitchSensitivity * UnityEngine.Input.GetAxis("Mouse Y");

            // Same clamp as in orbit mode: the angle between the backward axis and world up, minus
            // the pitch, must stay between 2 and 178 degrees.
            float angle = Vector3.Angle(-m_transform.forward, Vector3.up);
            if (angle - pitchRotAngle <= m_pitchAngleUpperBound)
                pitchRotAngle = angle - m_pitchAngleUpperBound;
            if (angle - pitchRotAngle >= m_pitchAngleLowerBound)
                pitchRotAngle = angle - m_pitchAngleLowerBound;

            // apply latest rotations
            m_transform.Rotate(Vector3.up, yawRotAngle, Space.World);
            // Yaw is applied about world up first, then pitch about the right axis that the yaw
            // produced.
            m_transform.Rotate(m_transform.right, pitchRotAngle, Space.World);
        }
    }

    private void UpdateCharacterController()
    {
        UpdateRotation();

        CustomRaycastHit hit;
        // The ray starts at the bottom of the controller plus the offset, just above the feet, and
        // is cast straight down.
        Ray ray = new Ray(m_characterController.Center + (-0.5f * m_characterController.Height + m_rayCastVerticalOffset) * Vector3.up,
            Vector3.down);
        Debug.DrawRay(ray.origin, ray.direction, Color.yellow);
        if (CollisionManager.GetInstance().RayCast(ray, out hit, float.PositiveInfinity, m_collisionLayers))
        {
            m_rayCastVerticalOffset = m_rayCastVerticalDefaultOffset;
            if (!m_isThereFloorBelow)
            {
                m_isThereFloorBelow = true;

                // On finding a floor again after a miss, the camera is placed standing on it and
                // the view is levelled; a view pointing straight up or down is left as it is.
                m_transform.position = hit.point + (0.5f * m_characterController.Height + m_rayCastVerticalOffset) * Vector3.up;

                Vector3 transformForwardWithFlatY = m_transform.forward;
                transformForwardWithFlatY.y = 0.0f;
                if (transformForwardWithFlatY.sqrMagnitude > Mathf.Epsilon)
                {
                    transformForwardWithFlatY.Normalize();
                    m_transform.LookAt(m_transform.position + transformForwardWithFlatY);
                }
            }
        }
        else
        {
            // Each miss lifts the ray start by one more height (0.1, 1.8, 3.5 with a height of
            // 1.7), so a floor above the character can still be found.
            m_isThereFloorBelow = false;
            m_rayCastVerticalOffset += m_characterController.Height;
        }

        Vector3 move = Vector3.zero;

        // Update movement.
        Vector3 transformForwardWithFlatY_ = m_transform.forward;
        transformForwardWithFlatY_.y = 0.0f;
        // Flattened so that walking keeps its height whatever the pitch. Looking straight up or
        // down leaves a zero vector, and the forward and back keys then do nothing.
        transformForwardWithFlatY_.Normalize();

        LogMovementActivity();

        if (UnityEngine.Input.GetKey(KeyCode.LeftArrow))
            move -= m_strafeSpeed * m_transform.right * Time.smoothDeltaTime;
        if (UnityEngine.Input.GetKey(KeyCode.RightArrow))
            move += m_strafeSpeed * m_transform.right * Time.smoothDeltaTime;
        if (UnityEngine.Input.GetKey(KeyCode.UpArrow))
            move += m_walkSpeed * transformForwardWithFlatY_ * Time.smoothDeltaTime;
        if (UnityEngine.Input.GetKey(KeyCode.DownArrow))
            move -= m_walkSpeed * transformForwardWithFlatY_ * Time.smoothDeltaTime;

        // Right Control starts a jump. While grounded, the jump ends on a later frame, so the
        // upward push lasts while airborne or until the character hits a ceiling.
        if (UnityEngine.Input.GetKeyDown(KeyCode.RightControl))
        {
            m_isJumping = true;
            m_jumpStartTime = Time.time;
        }

        // Right Shift crouches while held, keeping the previous height to restore on release.
        if (UnityEngine.Input.GetKeyDown(KeyCode.RightShift))
        {
            m_standUpCharacterHeight = m_characterController.Height;
            m_characterController.Height = m_crouchCharacterHeight;
        }

        if (UnityEngine.Input.GetKeyUp(KeyCode.RightShift))
        {
            m_characterController.Height = m_standUpCharacterHeight;
        }

        // Update height.
        if (m_characterController.IsGrounded)
        {
            m_isFlying = false;
            if (m_isJumping)
            {
                if (Time.time > m_jumpStartTime + Mathf.Epsilon)
                    m_isJumping = false;
            }
        }
        else
        {
            if (!m_isFlying)
            {
                m_isFlying = true;
                m_flyStartTime = Time.time;
            }

            // Fall speed grows with time since leaving the ground; at 0.5 s with 0.02 s frames the
            // step is 9.81 × 0.5 × 0.02 ≈ 0.1 units.
            move += m_gravity * Vector3.down * (Time.time - m_flyStartTime) * Time.smoothDeltaTime;
        }

        if (m_isJumping)
        {
            // A fixed upward step, for example 20 × 0.02 = 0.4 units per frame, added on top of
            // gravity.
            move += m_jumpSpeed * Vector3.up * Time.smoothDeltaTime;
        }

        CustomCharacterController.CCCollisionFlags moveFlag = m_characterController.Move(move);
        // Hitting something above ends the jump.
        if ((moveFlag & CustomCharacterController.CCCollisionFlags.Above) != 0)
        {
            if (m_isJumping)
                m_isJumping = false;
        }
    }

    private void LogMovementActivity()
    {
        // Uses GetKeyDown, so each press is logged once rather than on every frame the key is
        // held.
        if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
            _activityLogger.Log("strafeLeft");
        if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
            _activityLogger.Log("strafeRight");
        if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow))
            _activityLogger.Log("walkForward");
        if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
            _activityLogger.Log("walkBackward");
    }

    protected override void Update()
    {
        if (m_characterController != null)
        {
            UpdateCharacterController();
        }
    }
}
