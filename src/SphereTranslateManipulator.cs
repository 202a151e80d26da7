/*
 * Base class for sphere-shaped drag handles. In Awake each instance registers itself with one
 * shared picking controller, which is created on first use. That controller hit-tests the spheres
 * and calls OnPickBegin, OnPick and OnPickEnd, which pass the cursor ray to a
 * ConstrainedTranslateController. Init must supply that controller before picking starts. The
 * sphere radius is either a fixed world value or, in fixed-size mode, recomputed every frame from
 * a pixel size at the controller's depth.
 */
using UnityEngine;

using LORREDOR.Input;
using LORREDOR.Utils;
using LORREDOR.UI.Interface;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Renderer;

public class SphereTranslateManipulator : MonoBehaviour, IManipulatorRenderer
{
    protected float m_radius;
    protected Color m_color = Color.magenta;
    protected bool m_fixedSize;
    protected int m_pixelSize;

    protected Transform m_transform;

    public Transform Transform { get { return m_transform; } }

    public Vector3 ControllerPosition { get { return m_translateController.ControllerPosition; } }

    public float Radius {
        get { return m_radius; }
        set { m_radius = value; }
    }

    protected ConstrainedTranslateController m_translateController;
    protected ConstrainedTranslateController.DegreeOfFreedom m_degreeOfFreedom;
    protected bool m_isTranslating;

    /// <summary>
    /// Shared by all handles and cached by the first Start that runs.
    /// </summary>
    protected static Camera m_camera;
    protected static Transform m_cameraTransform;
    private static SphereTranslateManipulatorPickingController m_pickingController;

    protected virtual void Awake()
    {
        m_transform = transform;

        if (m_pickingController == null)
        {
            // Hidden from the hierarchy and created only by the first handle to wake.
            m_pickingController = new GameObject("SphereTranslateManipulatorPickingController") {hideFlags = HideFlags.HideInHierarchy}.AddComponent<SphereTranslateManipulatorPickingController>();
        }
        m_pickingController.AddSphereTranslateManipulator(this);
    }

    public void Init(ConstrainedTranslateController translateController, Color color, ConstrainedTranslateController.DegreeOfFreedom degreeOfFreedom)
    {
        m_translateController = translateController;
        m_color = color;
        m_degreeOfFreedom = degreeOfFreedom;
    }

    protected virtual void Start()
    {
        if (m_camera == null)
        {
            m_camera = CameraController.Main.Camera;
            m_cameraTransform = m_camera.transform;
        }
    }

    protected virtual void Update()
    {
        if (m_fixedSize)
        {
            // Gets the controller's depth along the camera's view direction.
            float controllerDist = Vector3.Dot(this.m_translateController.ControllerPosition - m_cameraTransform.position, m_cameraTransform.forward);

            Vector3 leftControllerScreenProj = m_camera.ScreenToWorldPoint(new Vector3(0.0f, m_pixelSize, controllerDist));
            Vector3 rightControllerScreenProj = m_camera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, controllerDist));

            // Projects two screen points m_pixelSize pixels apart vertically at that depth, and
            // their world distance is used as the diameter. For example, 40 pixels spanning 0.2
            // units give a radius of 0.1, so the sphere keeps the same screen size at any
            // distance.
            m_radius = 0.5f * Mathf.Abs((leftControllerScreenProj - rightControllerScreenProj).magnitude);
        }
    }

    public virtual void OnPickBegin(Ray cursorRay)
    {
        // Repeated begins during a drag are ignored until OnPickEnd clears the flag.
        if (!m_isTranslating)
        {
            m_translateController.Begin(cursorRay, m_degreeOfFreedom);
            m_isTranslating = true;
        }
    }

    public virtual void OnPick(Ray cursorRay)
    {
        m_translateController.Update(cursorRay);
    }

    public virtual void OnPickEnd()
    {
        if (m_isTranslating)
        {
            m_isTranslating = false;
            m_translateController.End();
        }
    }

    public virtual void OnHoverEnter() {}

    public virtual void OnHoverExit() {}

    public void EnableFixedSize(int pixelSize)
    {
        m_fixedSize = true;
        m_pixelSize = pixelSize;
    }

    public void DisableFixedSize(float radius)
    {
        m_fixedSize = false;
        m_radius = radius;
    }

    /// <summary>
    /// The component's enabled flag also decides whether the picking controller tests this handle
    /// at all.
    /// </summary>
    void IManipulatorRenderer.OnEnable()
    {
        this.enabled = true;
        OnToggle(true);
    }

    void IManipulatorRenderer.OnDisable()
    {
        this.enabled = false;
        OnToggle(false);
    }

    protected virtual void OnToggle(bool enabled) { }
}
