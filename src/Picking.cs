/*
 * Every frame, casts a ray from the main camera through the cursor position given by
 * UIMainController and tints the hit collider's renderer red. The previous one is set back to
 * white when the hover moves or ends, and OnGUI shows the picked collider's name at the bottom
 * left. With Left Alt held, a click calls the page function SpawnFlashObject with the cursor
 * position; otherwise each left-button release toggles the camera background between blue and
 * green. Awake disables the component when there is no main camera, so Update never runs without
 * one.
 */
using UnityEngine;

using LORREDOR.UI.Interface;

public class Picking : MonoBehaviour
{
    private Camera m_camera;

    private Collider m_currentPickedCollider;
    private Renderer m_currentPickedRenderer;

    private bool m_backgroundColorSwitch;

    // Use this for initialization
    public void Awake()
    {
        m_camera = Camera.main;
        if (m_camera == null)
        {
            Logger.LogError("Unable to find camera, picking won't work!\n");
            enabled = false;
            return;
        }

        m_camera.backgroundColor = Color.blue;
    }

    public void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, Screen.height - 50, 400, 50));
        string lName = "none";
        if (m_currentPickedCollider != null)
        {
            lName = m_currentPickedCollider.name;
        }

        GUILayout.Label("Picked object : " + lName);
        GUILayout.EndArea();
    }

    // Update is called once per frame
    public void Update()
    {
        // Check if the current mouse position is on an object in the scene
        RaycastHit raycastHit;
        bool pickCollider = Physics.Raycast(m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition), out raycastHit, Mathf.Infinity);

        if (pickCollider)
        {
            // Colours change only when the hit collider differs, not on every frame.
            if (raycastHit.collider != m_currentPickedCollider)
            {
                if (m_currentPickedRenderer != null)
                {
                    // Restores plain white, not whatever colour the material had before.
                    m_currentPickedRenderer.material.color = Color.white;
                }
                m_currentPickedCollider = raycastHit.collider;
                m_currentPickedRenderer = m_currentPickedCollider.GetComponent<Renderer>();
                if (m_currentPickedRenderer)
                {
                    m_currentPickedRenderer.material.color = Color.red;
                }
            }
        }
        else
        {
            if (m_currentPickedCollider != null)
            {
                if (m_currentPickedRenderer != null)
                {
                    m_currentPickedRenderer.material.color = Color.white;
                }
                m_currentPickedCollider = null;
                m_currentPickedRenderer = null;
            }
        }

        if (Input.GetKey(KeyCode.LeftAlt))
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 pos = UIMainController.Instance.Cursor.MousePosition;
                // Unity's screen y counts from the bottom; Screen.height - y turns it into a
                // top-down coordinate.
                Application.ExternalCall("SpawnFlashObject", pos.x, Screen.height - pos.y);
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (m_backgroundColorSwitch)
                {
                    m_camera.backgroundColor = Color.blue;
                }
                else
                {
                    m_camera.backgroundColor = Color.green;
                }
                // Starts false after Awake's blue, so the first release turns the background
                // green.
                m_backgroundColorSwitch = !m_backgroundColorSwitch;
            }
        }
    }
}
