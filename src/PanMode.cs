/*
 * Drags the scene so that the point picked when the mode starts stays under the cursor. Enable
 * records that point, its depth along the view and the camera position. Each Update casts from
 * that fixed position through the cursor onto the plane at that depth, then shifts the camera by
 * the gap.
 */
using System;
using UnityEngine;
using Zenject;

using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR.Displayer.Items.Model;

/// <summary>
/// Represents the camera mode used to pan the camera
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/Pan camera mode")]
public class PanCameraMode : CameraMode
{
    private Vector3 m_pickedPointWorldPos;
    private float m_pickedPointToCameraPlaneDist;
    private Vector3 m_onPickCameraWorldPos;

    /// <summary>
    /// <see cref="CameraMode.Enable"/>
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        PickInfo pickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

        if (pickInfo.collider != null)
        {
            m_pickedPointWorldPos = pickInfo.pickPoint;
            m_pickedPointToCameraPlaneDist = Vector3.Dot(m_pickedPointWorldPos - m_transform.position, m_transform.forward);
            m_onPickCameraWorldPos = m_transform.position;
        }
        else
        {
            m_onPickCameraWorldPos = m_transform.position;
            m_pickedPointWorldPos = m_transform.position;
            // With nothing picked the depth is 0, so the ray collapses to zero length and Update
            // leaves the camera where it was.
            m_pickedPointToCameraPlaneDist = 0.0f;
        }
    }

    protected override void Update()
    {
        Vector3 mouseScreenPos = UIMainController.Instance.Cursor.MousePosition;
        // ScreenToWorldPoint reads z as the distance in front of the camera; any positive value
        // gives the same direction.
        mouseScreenPos.z = 10.0f;
        
        m_transform.position = m_onPickCameraWorldPos; // avoid error computation

        Vector3 rayDir = m_cameraController.Camera.ScreenToWorldPoint(mouseScreenPos) - m_onPickCameraWorldPos;
        rayDir.Normalize();

        float rayCos = Vector3.Dot(m_transform.forward, rayDir);
        // Stretches the unit ray so that its forward part equals the pick depth; for example,
        // depth 5 and cosine 0.8 give length 6.25, ending on the pick plane.
        rayDir *= m_pickedPointToCameraPlaneDist / rayCos;

        Vector3 cameraDir = m_onPickCameraWorldPos + rayDir - m_pickedPointWorldPos;

        // Moves the camera opposite to the cursor's offset on that plane, so the picked point ends
        // up under the cursor.
        m_transform.position = m_onPickCameraWorldPos - cameraDir;
    }
}
