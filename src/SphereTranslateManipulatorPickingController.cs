/*
 * Owns mouse picking for every SphereTranslateManipulator from a single hidden object. Each frame
 * it casts the cursor ray against all registered spheres and keeps the nearest hit as the hovered
 * handle, with enter and exit notifications. It routes left-button down, hold and release to the
 * handle that was grabbed. Handles add themselves, and destroyed ones are dropped from the list
 * during picking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LORREDOR.Input;
using LORREDOR.Utils;
using LORREDOR.UI.Interface;

public class SphereTranslateManipulatorPickingController : MonoBehaviour
{
    private List<SphereTranslateManipulator> m_sphereTranslateManipulators;
    private static InputEventListener m_inputEventListener;

    private SphereTranslateManipulator m_pickedManipulator;
    /// <summary>
    /// Stays set from button down to button up, so a drag continues when the cursor leaves the
    /// sphere.
    /// </summary>
    private SphereTranslateManipulator m_selectedManipulator;

    private static Camera m_camera;
    private static Transform m_cameraTransform;

    /// <summary>
    /// Indices of destroyed entries are collected during a pass and removed after it, so the loop's
    /// indices stay valid.
    /// </summary>
    private List<int> m_manipulatorsToRemove;
    private Ray m_cursorRay;

    #region Singleton

    private static SphereTranslateManipulatorPickingController m_instance;

    private void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("SphereTranslateManipulatorPickingController instance already exists\n");
            Destroy(this);
            return;
        }

        m_sphereTranslateManipulators = new List<SphereTranslateManipulator>();
        m_pickedManipulator = null;

        m_manipulatorsToRemove = new List<int>();
    }

    #endregion

    private void Start()
    {
        if (InputController.Main != null)
        {
            if (m_inputEventListener == null)
            {
                m_inputEventListener = new InputEventListener(InputController.Main, "modifyItem");
            }
        }
        else
        {
            // Without a main input controller the component disables itself, so Update never runs.
            this.enabled = false;
        }

        if (m_camera == null)
        {
            m_camera = CameraController.Main.Camera;
            m_cameraTransform = m_camera.transform;
        }
    }

    private void Update()
    {
        if (m_sphereTranslateManipulators.Count > 0)
        {
            UpdatePicking();

            // The else-if chain handles one button event per frame, checking down, then held, then
            // up; a press only grabs the handle hovered at that moment.
            if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left))
            {
                if (m_pickedManipulator != null)
                {
                    m_selectedManipulator = m_pickedManipulator;
                    m_selectedManipulator.OnPickBegin(m_cursorRay);
                }
            }
            else if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left))
            {
                if (m_selectedManipulator != null)
                {
                    m_selectedManipulator.OnPick(m_cursorRay);
                }
            }
            else if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left))
            {
                if (m_selectedManipulator != null)
                {
                    m_selectedManipulator.OnPickEnd();
                    m_selectedManipulator = null;
                }
            }
        }
    }

    private void UpdatePicking()
    {
        Vector3 camPosition = m_cameraTransform.position;

        float minDist = float.PositiveInfinity;
        SphereTranslateManipulator pickedManipulator = null;

        m_cursorRay = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);

        for (int i=0; i<m_sphereTranslateManipulators.Count; i++)
        {
            SphereTranslateManipulator sphereTranslateManip = m_sphereTranslateManipulators[i];
            // A destroyed Unity object compares equal to null here, so its index is queued for
            // removal.
            if (sphereTranslateManip == null)
            {
                m_manipulatorsToRemove.Add(i);
                continue;
            }
            // Disabled handles are neither hovered nor picked.
            if (!sphereTranslateManip.enabled)
            {
                continue;
            }

            Vector3 intersectionPoint;
            if (MathUtils.GetRay3SphereIntersection(m_cursorRay, sphereTranslateManip.ControllerPosition, sphereTranslateManip.Radius, out intersectionPoint))
            {
                // Squared distance keeps the same ordering as plain distance without a square
                // root, and the intersection nearest the camera wins.
                float dist = (intersectionPoint - camPosition).sqrMagnitude;
                if (dist < minDist)
                {
                    minDist = dist;
                    pickedManipulator = sphereTranslateManip;
                }
            }
        }

        // Hover events fire only on a change; moving from handle A to handle B calls A's
        // OnHoverExit and then B's OnHoverEnter.
        if (pickedManipulator != m_pickedManipulator)
        {
            if (m_pickedManipulator != null)
            {
                m_pickedManipulator.OnHoverExit();
            }
            if (pickedManipulator != null)
            {
                pickedManipulator.OnHoverEnter();
            }
        }
        m_pickedManipulator = pickedManipulator;

        if (m_manipulatorsToRemove.Count > 0)
        {
            // Sorted in descending order, so each RemoveAt leaves the lower queued indices
            // unshifted; queued indices 1 and 3 remove index 3 first and then index 1.
            m_manipulatorsToRemove.Sort((a,b) => a < b? 1: (a == b? 0 : -1));
            for (int i=0; i<m_manipulatorsToRemove.Count; i++)
            {
                int removeIndex = m_manipulatorsToRemove[i];
                m_sphereTranslateManipulators.RemoveAt(removeIndex);
            }
            m_manipulatorsToRemove.Clear();
        }
    }

    public void AddSphereTranslateManipulator(SphereTranslateManipulator manipulator)
    {
        m_sphereTranslateManipulators.Add(manipulator);
    }
}
