/*
 * Drives a Unity camera: it keeps each controller in a static registry by name, keeps the
 * horizontal and vertical field of view consistent as the screen aspect changes, and switches
 * between the CameraMode components on the same object while moving the input controller into
 * "cameraNav" mode and back. FocusOnScene gathers target nodes, builds a bounding box, picks a
 * view rotation, and then either fits an orthographic camera directly or computes a perspective
 * distance that it hands to TransitionTo. TransitionTo stores begin and end waypoints, and Update
 * advances them each frame through UpdateTransition until the duration has elapsed. Awake must run
 * before GetCameraController or Main is used, and Start must run before any mode switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Collision;
using LORREDOR.Input;
using LORREDOR.Utils;
using static LORREDOR.Utils.MathUtils;
using LORREDOR.UI.Interface;

/// <summary>
/// Camera controller class to handle projection and rendering issues
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Camera controller")]
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Key under which this controller is stored in the static registry; the Main property looks up
    /// the entry named "main".
    /// </summary>
    public string m_name = "main";
    public ICameraBase SourceAuthoringCamera;

    /// <summary>
    /// Default near clip plane
    /// </summary>
    public float m_defaultNearClipPlane = 0.01f;

    /// <summary>
    /// Default far clip plane
    /// </summary>
    public float m_defaultFarClipPlane = 1000.0f;

    /// <summary>
    /// Transition duration in seconds
    /// </summary>
    public float m_viewsTransitionDuration = 0.5f;

    /// <summary>
    /// Shrink factor of scene viewport width scene use when focusing on an object
    /// </summary>
    public float m_viewportWidthFocusShrinkFactor = 1.0f;

    /// <summary>
    /// Scene's ortho viewport Size in pixels
    /// </summary>
    private Vector3 m_sceneOrthoSize = Vector2.zero;

    /// <summary>
    /// Current horizontal field of view of camera
    /// </summary>
    private float m_horizontalFov = 60.0f;

    protected Transform m_transform;
    protected Camera m_camera;

    /// <summary>
    /// Keyed by each mode component's concrete runtime type, so SetCurrentMode&lt;T&gt; and
    /// IsCurrentMode&lt;T&gt; match only that exact type, never a base class.
    /// </summary>
    protected Dictionary<System.Type, CameraMode> m_cameraModes;
    protected CameraMode m_currentCameraMode;

    /// <summary>
    /// Stays null when a ScreenshoterManager instance exists at Start, and in that case mode
    /// switches leave the input mode untouched.
    /// </summary>
    protected InputController m_inputController;
    protected InputEventListener m_cameraInputEventListener;
    /// <summary>
    /// The name of the last InputController mode that was active before setting current camera mode
    /// Useful to backup the current input mode anytime the camera mode is disabled
    /// </summary>
    protected String m_lastInputModeName = null;

    /// <summary>
    /// Fetched lazily in OnPostRender, so it is looked up again on every render while the manager
    /// is still missing.
    /// </summary>
    protected GraphicsManager m_graphicsManager;

    /// <summary>
    /// While true, Update calls UpdateTransition every frame and FocusOnScene returns without doing
    /// anything.
    /// </summary>
    protected bool m_isInTransition = false;

    /// <summary>
    /// Camera will invoke graphic manager onPostRender() if true.
    /// </summary>
    public bool renderGraphicsManager = true;

    /// <summary>
    /// Reset scene ortho size to zero. Scene ortho size will then be updated to reflect the scene's size in pixels for the next frame.
    /// </summary>
    public void ResetSceneOrthoSize()
    {
        // Only the orthographic branch of FocusOnScene writes a non-zero size back into this
        // field.
        m_sceneOrthoSize = Vector2.zero;
    }

    /// <summary>
    /// Define camera view orientation following these options
    /// </summary>
    public enum ViewOrientation
    {
        /// <summary>
        /// FocusOnScene keeps the current rotation for Custom only when the previous focus was also
        /// Custom; otherwise it switches to the 45°/45° oblique rotation.
        /// </summary>
        Custom = 0,
        Oblique = 1,
        Front = 2,
        Back = 3,
        Left = 4,
        Right = 5,
        Top = 6,
        Bottom = 7,
        /// <summary>
        /// Keeps the camera's rotation unconditionally, whatever orientation was used before.
        /// </summary>
        Current = 8
    };

    /// <summary>
    /// Define camera focus fit scheme following these options
    /// </summary>
    public enum FocusFitScheme
    {
        AutoFit = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitHorizontallyBottom = 3,
        FitVerticallyBottom = 4,
        /// <summary>
        /// Handled only by the perspective branch of FocusOnScene; an orthographic camera reaches
        /// the unsupported-scheme error log.
        /// </summary>
        AutoFitInsideUI = 5
    };

    private bool m_initialized = false;

    /// <summary>
    /// Remembers the orientation of the last FocusOnScene call so that a following Custom request
    /// can tell whether to keep the current rotation.
    /// </summary>
    private ViewOrientation m_currentViewOriention = ViewOrientation.Custom;

    private CameraWayPoint m_transitionBeginWaypoint;
    private CameraWayPoint m_transitionEndWaypoint;
    /// <summary>
    /// Seconds for the active transition; it is only set when it is above Mathf.Epsilon, so the
    /// division in UpdateTransition never uses zero.
    /// </summary>
    private float m_transitionDuration;
    private float m_transitionTime;

    /// <summary>
    /// Last screen size seen; Update compares it with Screen each frame to detect a resize.
    /// </summary>
    int screenWidth;
    int screenHeight;

    /// <summary>
    /// Shared by all controllers and created by the first Awake that finds it null;
    /// GetCameraController dereferences it, so it must exist before any lookup.
    /// </summary>
    static Dictionary<string, CameraController> m_cameraControllers;

    static CameraController m_mainCameraController = null;

    /// <summary>
    /// Caches the first non-null result; if the lookup returns null, the next access tries again.
    /// </summary>
    public static CameraController Main
    {
        get
        {
            if (m_mainCameraController == null)
            {
                m_mainCameraController = CameraController.GetCameraController("main");
            }
            return m_mainCameraController;
        }
    }

    public static bool Exists()
    {
        // Becomes true as soon as any controller's Awake has created the registry, and stays true
        // even after every entry has been removed through Destroy.
        return (m_cameraControllers != null);
    }

    /// <summary>
    /// Get a non scale-based transform component
    /// </summary>
    public Transform Transform
    {
        get { return m_transform; }
    }


    /// <summary>
    /// Get the current optimized frustum from camera
    /// </summary>
    public Frustum3 Frustum
    {
        get
        {
            Vector2 frustumSize1AtDistance = Vector2.zero;
            // Tangent of half the vertical FOV times the near distance gives the half-height of
            // the view at the near plane; for 60° and near 0.01 that is 0.577 × 0.01 ≈ 0.0058.
            frustumSize1AtDistance.y = Mathf.Tan(0.5f * GetComponent<Camera>().fieldOfView * Mathf.Deg2Rad) * GetComponent<Camera>().nearClipPlane;
            // Half-width follows from the aspect ratio, e.g. 16/9 × 0.0058 ≈ 0.0103.
            frustumSize1AtDistance.x = GetComponent<Camera>().aspect * frustumSize1AtDistance.y;

            return new Frustum3(
                m_transform.position,
                m_transform.forward,
                m_transform.right,
                m_transform.up,
                frustumSize1AtDistance,
                m_camera.nearClipPlane,
                m_camera.farClipPlane);
        }
    }

    public float HorizontalFov
    {
        get
        {
            return m_horizontalFov;
        }
        set
        {
            m_horizontalFov = value;
            // Unity's fieldOfView is vertical, so the stored horizontal angle is converted with v
            // = 2·atan(tan(h/2)/aspect); for h = 90° and aspect 2 this gives 2·atan(0.5) ≈ 53.13°.
            m_camera.fieldOfView = 2 * Mathf.Atan(Mathf.Tan(m_horizontalFov * Mathf.Deg2Rad * 0.5f) / m_camera.aspect)
                * Mathf.Rad2Deg;
            // Notifies the UI on every assignment, including each interpolated step of a
            // transition.
            UIMainController.FireFovChanged();
        }
    }

    public Vector2 SceneOrthoSize
    {
        get
        {
            // Converting to Vector2 drops the depth component; only the width and height along the
            // last focus orientation are returned.
            return m_sceneOrthoSize;
        }
    }

    public InputEventListener CameraInput
    {
        get
        {
            return m_cameraInputEventListener;
        }
    }

    public static CameraController GetCameraController(string cameraControllerName)
    {
        CameraController cameraController = null;

        // Returns null after logging when the name is not registered.
        if (!m_cameraControllers.TryGetValue(cameraControllerName, out cameraController))
        {
            Logger.LogError("Unable to find camera controller : " + cameraControllerName + "\n");
        }

        return cameraController;
    }

    public Camera Camera
    {
        get { return m_camera; }
    }

    protected virtual void Awake()
    {
        m_transform = transform;
        m_camera = GetComponent<Camera>();

        // Pushes the default 60° horizontal angle through the setter so the camera's vertical FOV
        // matches its current aspect from the first frame.
        HorizontalFov = m_horizontalFov;

        // Seeds the stored size with the current screen, so Update does not treat the first frame
        // as a resize.
        UIMainController.RealScreenWidth = screenWidth = Screen.width;
        UIMainController.RealScreenHeight = screenHeight = Screen.height;


        if ( m_camera == null)
        {
            Logger.LogError("Unable to find Camera component!\n");
            return;
        }

        // Only the controller whose Awake creates the registry adds itself here; any other
        // controller gets its entry in Start.
        if (m_cameraControllers == null )
        {
            m_cameraControllers = new Dictionary<string, CameraController>();

            if (!m_cameraControllers.ContainsKey(m_name))
            {
                m_cameraControllers.Add(m_name, this);
            }
            else
            {
                Logger.LogError("Camera controller with name : " + m_name + " already exists in scene!\n", this);
            }
        }
    }

    /// <summary>
    /// Start method for initializing member variables
    /// </summary>
    protected virtual void Start()
    {
        // Built in Start rather than Awake, so calling SetCurrentMode before Start has run finds
        // no dictionary.
        m_cameraModes = new Dictionary<Type,CameraMode>();

        CameraMode[] cameraModes = GetComponents<CameraMode>();

        if (cameraModes != null && cameraModes.Length != 0)
        {
            for (int i = 0; i < cameraModes.Length; i++)
            {
                CameraMode cameraMode = cameraModes[i];
                // Dictionary.Add throws if two mode components on the object share the same
                // concrete type.
                m_cameraModes.Add(cameraMode.GetType(), cameraMode);

                // Every mode starts disabled, so none runs its Update until SetCurrentMode enables
                // it.
                cameraMode.Disable();
            }
        }

        // Fills a missing or null entry; a controller that Awake already registered under "main"
        // finds itself here and passes silently.
        if (!m_cameraControllers.ContainsKey(m_name) || m_cameraControllers[m_name] == null)
        {
            m_cameraControllers[m_name] = this;
        }
        else
        {
            if (m_name != "main")
            {
                Logger.LogError("Camera controller with name : " + m_name + " already exists in scene!\n");
            }
        }

        // In a screenshot context no camera input listener is created, and FocusOnScene also skips
        // the selection lookup below.
        if ( null == ScreenshoterManager.GetInstance() )
        {
            m_inputController = InputController.Main;
            if (m_inputController != null)
            {
                m_cameraInputEventListener = new InputEventListener(m_inputController, "default");
            }
        }
    }

    /// <summary>
    /// Initialize the camera controller component.
    /// </summary>
    private void Init()
    {
        // Sets the flag only; Update calls this once on its first frame.
        m_initialized = true;
    }

    /// <summary>
    /// Destroy camera and associated scripts managed by this camera controller.
    /// </summary>
    public void Destroy()
    {
        // Removes the registry entry first, then destroys this component only; the GameObject and
        // its Camera remain.
        m_cameraControllers.Remove(m_name);
        UnityEngine.MonoBehaviour.Destroy(this);
    }
    
    /// <summary>
    /// What happens every frame.
    /// </summary>
    protected virtual void Update()
    {
        if (!m_initialized)
        {
            Init();
        }

        if (m_isInTransition == true)
        {
            UpdateTransition();
        }

        // On a resize the vertical FOV is held fixed and the horizontal angle is recomputed, the
        // inverse of the HorizontalFov setter: with 60° vertical and aspect 16/9, 2·atan(0.577 ×
        // 1.778) ≈ 91.5°.
        if( screenWidth != Screen.width || screenHeight != Screen.height )
        {
            float resRatio = (float)Screen.width / Screen.height;
            m_camera.aspect = resRatio;
            m_horizontalFov = 2 * Mathf.Atan( Mathf.Tan(m_camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * m_camera.aspect ) * Mathf.Rad2Deg;

            screenWidth = Screen.width;
            screenHeight = Screen.height;

            // Passes the new size to the UI and then signals the FOV change, because the
            // horizontal angle has just changed.
            UIMainController.SetScreenSize(Screen.width, Screen.height);
            UIMainController.FireFovChanged();
        }
    }

    /// <summary>
    /// Set mode to be used when rendering to camera
    /// </summary>
    public void SetCurrentMode<T>()
    {
        CameraMode cameraMode = null;

        // Lookup uses typeof(T), so T must be the exact component type registered in Start.
        if (m_cameraModes.TryGetValue(typeof(T), out cameraMode))
        {
            // The previous input mode is saved only when the active mode is not already
            // "cameraNav"; switching between two camera modes therefore keeps the mode that was
            // active before the first switch, which SetCurrentModeNull restores.
            if (m_inputController != null && !m_inputController.GetActiveInputModeName().Equals("cameraNav"))
            {
                m_lastInputModeName = m_inputController.GetActiveInputModeName();
                m_inputController.SetActiveInputMode("cameraNav");
            }

            // The old mode is disabled before the new one is enabled, so two modes never update in
            // the same frame.
            if (m_currentCameraMode != null)
            {
                m_currentCameraMode.Disable();
            }

            m_currentCameraMode = cameraMode;
        
            m_currentCameraMode.Enable();
        }
        else
        {
            Logger.LogError( "Camera mode : " + typeof( T ).Name + " does not exist!\n");
        }
    }

    public void SetCurrentModeNull()
    {
        // Restores the input mode saved by SetCurrentMode and clears it, so a second call does not
        // restore it again.
        if (m_inputController != null && !string.IsNullOrEmpty(m_lastInputModeName) )
        {
            m_inputController.SetActiveInputMode(m_lastInputModeName);
            m_lastInputModeName = null;
        }
        if (m_currentCameraMode != null)
        {
            m_currentCameraMode.Disable();
            m_currentCameraMode = null;
        }
    }

    /// <summary>
    /// Returns if the current camera mode is of a certain type
    /// </summary>
    public bool IsCurrentMode<T>()
    {
        // Uses exact type equality, so a subclass of T reports false.
        if (m_currentCameraMode != null && m_currentCameraMode.GetType() == typeof(T))
        {
            return true;
        }
        return false;
    }
                
    /// <summary>
    /// Invoked after rendering
    /// </summary>
    public virtual void OnPostRender()
    {
        // Setting renderGraphicsManager to false skips the manager entirely, including its lazy
        // lookup.
        if ( ! renderGraphicsManager ) {
            return;
        }
        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }

        if ( m_graphicsManager != null) 
        {
            m_graphicsManager.OnPostRender();
        }
    }

    private void UpdateTransition()
    {
        m_transitionTime += Time.deltaTime;

        // Fraction of the transition elapsed; with a duration of 0.5 s and frames of 0.1 s it goes
        // 0.2, 0.4, … until it reaches 1.0.
        float t = m_transitionTime / m_transitionDuration;

        // The final frame snaps exactly to the end waypoint rather than interpolating, so a large
        // deltaTime never overshoots.
        if (t >= 1.0f)
        {
            m_transform.position = m_transitionEndWaypoint.position;
            m_transform.rotation = m_transitionEndWaypoint.rotation;
            HorizontalFov = m_transitionEndWaypoint.fov;
            m_camera.nearClipPlane = m_transitionEndWaypoint.nearClipPlane;

            m_isInTransition = false;
        }
        else
        {
            m_transform.position = Vector3.Lerp(m_transitionBeginWaypoint.position, m_transitionEndWaypoint.position, t);
            // Quaternion.Lerp interpolates componentwise and normalizes, which is close to a
            // spherical path for small angles.
            m_transform.rotation = Quaternion.Lerp(m_transitionBeginWaypoint.rotation, m_transitionEndWaypoint.rotation, t);
            // Goes through the HorizontalFov setter, so the vertical FOV and the UI notification
            // follow every step.
            HorizontalFov = Mathf.Lerp(m_transitionBeginWaypoint.fov, m_transitionEndWaypoint.fov, t);
            m_camera.nearClipPlane = Mathf.Lerp(m_transitionBeginWaypoint.nearClipPlane, m_transitionEndWaypoint.nearClipPlane, t);
        }

        // Keep rendering until end of transition
        ApplicationFocusController.GetInstance().Refresh();
    }

    /// <summary>
    /// Transition from current view to new position and rotation using transition time
    /// </summary>
    public void TransitionTo(Vector3 position, Quaternion rotation, float  transitionDuration)
    {
        // Passes the current FOV and near plane as the end values, so only position and rotation
        // change.
        TransitionTo(position, rotation, HorizontalFov, m_camera.nearClipPlane, transitionDuration);
    }

    /// <summary>
    /// Transition from current view to new position and rotation using transition time
    /// </summary>
    public void TransitionTo(Vector3 position, Quaternion rotation, float fov, float nearClipPlane, float transitionDuration)
    {
        // Durations at or below Mathf.Epsilon jump immediately; in that branch only position and
        // rotation are applied and the fov and nearClipPlane arguments are not used.
        if (transitionDuration > Mathf.Epsilon)
        {
            // The begin waypoint is captured from the live transform, so the interpolation starts
            // from wherever the camera is at the moment of the call.
            m_transitionBeginWaypoint = new CameraWayPoint(string.Empty, m_transform.position, m_transform.rotation, HorizontalFov, m_camera.nearClipPlane);
            m_transitionEndWaypoint = new CameraWayPoint(string.Empty, position, rotation, fov, nearClipPlane);
            m_transitionDuration = transitionDuration;
            m_transitionTime = 0.0f;
            m_isInTransition = true;
        }
        else
        {
            m_transform.position = position;
            m_transform.rotation = rotation;
        }
    }

    /// <summary>
    /// Empty hook that FocusOnScene calls after a successful focus, for subclasses to override.
    /// </summary>
    protected virtual void OnFocusOnScene()
    {

    }

    public void FocusOnScene(ViewOrientation viewOrientation, bool useTransition = true)
    {
        // Uses AutoFit and lets the full overload fall back to the current selection or the
        // scene's root children.
        FocusOnScene(viewOrientation, useTransition, FocusFitScheme.AutoFit, null);
    }

    /// <summary>
    /// Focus camera on current scene objects.
    /// </summary>
    public void FocusOnScene(ViewOrientation viewOrientation, bool useTransition, FocusFitScheme fitScheme, List<Node> selectedNodes = null)
    {
        // A request that arrives mid-transition is dropped, not queued.
        if (m_isInTransition)
            return;

        if (null == ScreenshoterManager.GetInstance())
        {
            // Without a screenshot manager an empty or missing list is replaced by a copy of the
            // current selection.
            if (selectedNodes == null || selectedNodes.Count == 0)
            {
                selectedNodes = ManipulationsManager.GetInstance().SelectedNodesCopy;
            }
        }

        if (selectedNodes == null)
        {
            selectedNodes = new List<Node>();
        }

        // With nothing selected, falls back to the root's visible direct children with m_id >= 0;
        // if the root has no children at all the method returns without moving the camera.
        if (selectedNodes.Count == 0)
        {
            List<Node> childNodes = SceneManager.GetInstance().GetRootNode().Children;

            if (childNodes != null && childNodes.Count > 0)
            {
                for (int i = 0; i < childNodes.Count; i++)
                {

                    Node childNode = childNodes[i];

                    if (childNode.m_id >= 0 && childNode.IsVisible)
                    {
                        selectedNodes.Add(childNode);
                    }
                }

            }
            else
            {
                return;
            }
        }

        if (selectedNodes.Count > 0)
        {
            Quaternion targetOrientation = m_transform.rotation;

            switch (viewOrientation)
            {
                case ViewOrientation.Front:
                    targetOrientation = Quaternion.identity;
                    break;

                case ViewOrientation.Back:
                    targetOrientation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
                    break;

                case ViewOrientation.Left:
                    targetOrientation = Quaternion.Euler(new Vector3(0, 90.0f, 0));
                    break;

                case ViewOrientation.Right:
                    targetOrientation = Quaternion.Euler(new Vector3(0, -90.0f, 0));
                    break;

                case ViewOrientation.Top:
                    targetOrientation = Quaternion.Euler(new Vector3(90.0f, 0, 0));
                    break;

                case ViewOrientation.Bottom:
                    targetOrientation = Quaternion.Euler(new Vector3(-90.0f, 0, 0));
                    break;

                case ViewOrientation.Custom:
                    // Repeated Custom requests keep the user's rotation; a Custom request after a
                    // fixed view returns to the 45°/45° oblique angle.
                    if (m_currentViewOriention == ViewOrientation.Custom)
                    {
                        targetOrientation = m_transform.rotation;
                    }
                    else
                    {
                        targetOrientation = Quaternion.Euler(new Vector3(45.0f, 45.0f, 0));
                    }
                    break;

                case ViewOrientation.Oblique:
                    targetOrientation = Quaternion.Euler(new Vector3(45.0f, 45.0f, 0));
                    break;

                case ViewOrientation.Current:
                    targetOrientation = m_transform.rotation;
                    break;

                default:
                    break;
            }

            m_currentViewOriention = viewOrientation;

            // In this mode the box is built in camera-local space after rotating to the target, so
            // it is aligned with the view rather than the world axes.
            bool useGeomOriented = (ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().IsTelrenoContext);

            AABB sceneAABB = new AABB();

            if (useGeomOriented)
            {
                // The rotation must be set before the walk, because EncapsulateViewProjectedNode
                // converts vertices with the camera's current transform.
                m_transform.rotation = targetOrientation;

                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    Node selectedNode = selectedNodes[i];
                    EncapsulateViewProjectedNode(selectedNode, sceneAABB);
                }
            }
            else
            {
                Transform m_SceneParent = SceneManager.GetInstance().GetRootNode().Transform;
                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    Node selectedNode = selectedNodes[i];

                    if (null == ScreenshoterManager.GetInstance())
                    {
                        // Uses each node's stored hierarchy box in world space.
                        sceneAABB.Encapsulate(selectedNode.HierarchyAABB);
                    }
                    else
                    {
                        // Screenshot path: bounds are recomputed from the node's transforms
                        // relative to the scene root's transform.
                        Bounds bounds = MiscUtils.GetHierarchicalBounds(selectedNode.Transform, m_SceneParent, true);

                        sceneAABB.Encapsulate(new AABB(bounds));
                    }
                }
            }

            // An invalid box, such as one that was never grown, leaves the camera unchanged; the
            // error is logged only in a screenshot context.
            if (!sceneAABB.IsValid())
            {
                if (ScreenshoterManager.GetInstance() != null)
                    Debug.LogError("Error in FocusOnScene() : sceneAABB is invalid\n");
                return;
            }

            Vector3 sceneAABBCenter = sceneAABB.Center;
            Vector3 sceneAABBExtents = sceneAABB.Extents;

            Vector3[] sceneAABBVertices = new Vector3[8];
            // The eight corners are offsets from the box center built from the extents alone, so
            // the projections below measure spread around the center and the center is added back
            // when the camera is positioned.
            sceneAABBVertices[0] = sceneAABBExtents.x * Vector3.right + sceneAABBExtents.y * Vector3.up + sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[1] = sceneAABBExtents.x * Vector3.right + sceneAABBExtents.y * Vector3.up - sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[2] = sceneAABBExtents.x * Vector3.right - sceneAABBExtents.y * Vector3.up + sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[3] = sceneAABBExtents.x * Vector3.right - sceneAABBExtents.y * Vector3.up - sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[4] = -sceneAABBExtents.x * Vector3.right + sceneAABBExtents.y * Vector3.up + sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[5] = -sceneAABBExtents.x * Vector3.right + sceneAABBExtents.y * Vector3.up - sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[6] = -sceneAABBExtents.x * Vector3.right - sceneAABBExtents.y * Vector3.up + sceneAABBExtents.z * Vector3.forward;
            sceneAABBVertices[7] = -sceneAABBExtents.x * Vector3.right - sceneAABBExtents.y * Vector3.up - sceneAABBExtents.z * Vector3.forward;

            if (m_camera.orthographic)
            {
                // Projection Matrix Aligned side 3D dimension size
                Vector3 m_orientationVecX = targetOrientation * Vector3.right;
                Vector3 m_orientationVecY = targetOrientation * Vector3.up;
                Vector3 m_orientationVecZ = targetOrientation * Vector3.forward;

                m_sceneOrthoSize = Vector2.zero;
                Vector3 minSideSize = new Vector3(Mathf.Infinity, Mathf.Infinity, Mathf.Infinity);
                Vector3 maxSideSize = new Vector3(Mathf.NegativeInfinity, Mathf.NegativeInfinity, Mathf.NegativeInfinity);

                for (int i = 0; i < 8; i++)
                {
                    Vector3 sceneAABBVertice = sceneAABBVertices[i];

                    if( useGeomOriented )
                    {
                        // Turns the camera-local offset into a world point; the constant
                        // translation this adds cancels out in the max−min spans computed below.
                        sceneAABBVertice = m_transform.TransformPoint(sceneAABBVertice);
                    }

                    float dotSide = Vector3.Dot(sceneAABBVertice, m_orientationVecX);

                    if (dotSide > maxSideSize.x)
                    {
                        maxSideSize.x = dotSide;
                    }

                    if (dotSide < minSideSize.x)
                    {
                        minSideSize.x = dotSide;
                    }

                    dotSide = Vector3.Dot(sceneAABBVertice, m_orientationVecY);

                    if (dotSide > maxSideSize.y)
                    {
                        maxSideSize.y = dotSide;
                    }

                    if (dotSide < minSideSize.y)
                    {
                        minSideSize.y = dotSide;
                    }

                    dotSide = Vector3.Dot(sceneAABBVertice, m_orientationVecZ);

                    if (dotSide > maxSideSize.z)
                    {
                        maxSideSize.z = dotSide;
                    }

                    if (dotSide < minSideSize.z)
                    {
                        minSideSize.z = dotSide;
                    }
                }

                // Span of the box along the view's right, up and forward axes; e.g. a 4 × 2 × 6
                // box seen from Front gives (4, 2, 6).
                m_sceneOrthoSize = maxSideSize - minSideSize;

                m_transform.rotation = targetOrientation;

                if (useGeomOriented)
                {
                    // The center was gathered in camera-local space, so it is moved to world space
                    // only after the rotation has been set.
                    sceneAABBCenter = m_transform.TransformPoint(sceneAABBCenter);
                }

                float halfClippingPlaneScale;
                // Uses the larger of the width and height as an extra backing-off margin so the
                // near plane stays clear of the box.
                if (m_sceneOrthoSize.x > m_sceneOrthoSize.y)
                    halfClippingPlaneScale = m_sceneOrthoSize.x;
                else
                    halfClippingPlaneScale = m_sceneOrthoSize.y;

                // Backs off by half the depth plus the near distance plus the margin; for the 4 ×
                // 2 × 6 example with near 0.01 that is 3 + 0.01 + 4 = 7.01 from the center.
                m_transform.position = sceneAABBCenter - (m_sceneOrthoSize.z * 0.5f + m_defaultNearClipPlane + halfClippingPlaneScale) * m_orientationVecZ;

                m_camera.nearClipPlane = m_defaultNearClipPlane - 0.001f; // far-near, from previous setting could end up <0 when changing
                // Far distance matches the back face: 7.01 + 3 = 10.01 = 6 + 0.01 + 4 in the same
                // example.
                m_camera.farClipPlane = m_sceneOrthoSize.z + m_defaultNearClipPlane + halfClippingPlaneScale;

                if (fitScheme == FocusFitScheme.AutoFit)
                {
                    // Compares the box's width-to-height ratio with the screen's; Epsilon keeps a
                    // flat box with zero height from dividing by zero.
                    if (m_sceneOrthoSize.x / (m_sceneOrthoSize.y + Mathf.Epsilon) > m_camera.aspect)
                    {
                        // Width-limited: orthographicSize is a half-height, so the half-width is
                        // divided by the aspect; for width 4 and aspect 16/9 this gives 1.125, and
                        // the view's height of 2.25 covers the box height of 2.
                        m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.x / m_camera.aspect;
                    }
                    else
                    {
                        m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;
                    }
                }
                else if (fitScheme == FocusFitScheme.FitVertically)
                {
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;
                }
                else if (fitScheme == FocusFitScheme.FitHorizontally)
                {
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.x / m_camera.aspect;
                }
                else if (fitScheme == FocusFitScheme.FitHorizontallyBottom)
                {
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.x / m_camera.aspect;

                    // Align camera location to bottom of object
                    float vertDiff = 0.5f * m_sceneOrthoSize.y - m_camera.orthographicSize;
                    // Shifts the camera so the bottom of the view meets the bottom of the box:
                    // with a box height of 2 and size 1.125 the difference is −0.125, moving the
                    // camera up by 0.125 so the view's lower edge sits at center − 1.
                    m_transform.position -= vertDiff * m_orientationVecY;
                }
                else if (fitScheme == FocusFitScheme.FitVerticallyBottom)
                {
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;

                    // Align camera location to bottom of object
                    float halfYDiff = 0.5f * m_sceneOrthoSize.y - m_camera.orthographicSize;
                    m_transform.position -= halfYDiff * m_transform.up;
                }
                else
                {
                    // Also reached by AutoFitInsideUI, which only the perspective branch handles.
                    Logger.LogError("Unsupported focus fit scheme : " + fitScheme.ToString() + "\n");
                }
            }
            else
            {
                // The perspective branch restores the default clip planes, undoing the box-based
                // planes an earlier orthographic focus may have set.
                m_camera.nearClipPlane = m_defaultNearClipPlane;
                m_camera.farClipPlane = m_defaultFarClipPlane;

                float rotationAngleCamDifference = 0f;
                float cameraNudgeToClipEdges = 1.05f;

                // Slopes of the view edges: a point at forward distance d is inside when |up
                // offset| ≤ d·perspY and |right offset| ≤ d·perspX; a shrink factor below 1
                // narrows the usable width.
                float perspY = Mathf.Tan(Mathf.Deg2Rad * m_camera.fieldOfView * 0.5f);
                float perspX = m_viewportWidthFocusShrinkFactor*m_camera.aspect * perspY;

                float displacement = 0.0f;

                if (fitScheme == FocusFitScheme.AutoFitInsideUI)
                {
                    // Excludes the library panel's width from the usable screen; e.g. with a 1920
                    // px screen and a 480 px panel the fraction is 0.25.
                    float libraryWidth = UIMainController.Instance.LibraryController.GetLibraryWidth();
                    float effectiveScreenWidth = UIMainController.RealScreenWidth - libraryWidth;

                    float cameraMoveAngle = Mathf.Rad2Deg * Mathf.Atan(perspX);
                    // Turns the view by that fraction of the horizontal half-angle: with aspect
                    // 16/9 and a 60° vertical FOV, atan(1.026) ≈ 45.7°, so about 11.4°.
                    rotationAngleCamDifference = (libraryWidth / UIMainController.RealScreenWidth) * cameraMoveAngle;

                    float innerUIScreenAspect = effectiveScreenWidth / UIMainController.RealScreenHeight;
                    // Refits using the narrower area's aspect, e.g. 1440/1080 ≈ 1.33 instead of
                    // 1.78.
                    perspX = m_viewportWidthFocusShrinkFactor * innerUIScreenAspect * perspY;

                    cameraNudgeToClipEdges = 1.0f;
                }

                // Camera orientation left-shited to align to geom edges correctly
                Vector3 orientationVecX = Quaternion.Euler(-Vector3.up* rotationAngleCamDifference) * targetOrientation * Vector3.right;
                Vector3 orientationVecY = Quaternion.Euler(-Vector3.up * rotationAngleCamDifference) * targetOrientation * Vector3.up;
                Vector3 orientationVecZ = Quaternion.Euler(-Vector3.up * rotationAngleCamDifference) * targetOrientation * Vector3.forward;

                // Compute maximum displacement of all vertices along the nearest vector to 0
                for (int i = 0; i < 8; i++)
                {
                    // Distance from the center needed for this corner to fit vertically, reduced
                    // by how far the corner lies toward the camera's forward direction; with a 60°
                    // FOV an up offset of 1 and a forward offset of −1 need 1/0.577 + 1 ≈ 2.73.
                    float displacementValue = Mathf.Abs(Vector3.Dot(sceneAABBVertices[i], orientationVecY)) / perspY;

                    displacementValue -= Vector3.Dot(sceneAABBVertices[i], orientationVecZ);

                    if (displacementValue > displacement)
                    {
                        displacement = displacementValue;
                    }

                    // Same test against the horizontal slope; the largest value over all corners
                    // and both axes wins, and since it starts at 0 the distance is never negative.
                    displacementValue = Mathf.Abs(Vector3.Dot(sceneAABBVertices[i], orientationVecX)) / perspX;

                    displacementValue -= Vector3.Dot(sceneAABBVertices[i], orientationVecZ);

                    if (displacementValue > displacement)
                    {
                        displacement = displacementValue;
                    }
                }

                // Move camera correctly according to next vector
                // Nudge to clip edges with this spurious multiplication...
                TransitionTo(sceneAABBCenter - cameraNudgeToClipEdges * displacement * orientationVecZ, targetOrientation, useTransition ? m_viewsTransitionDuration : 0.0f);
            }

            OnFocusOnScene();
        }
    }

    /// <summary>
    /// Recursively grows the box with every mesh vertex of active node objects, first moving each
    /// vertex into world space and then into this camera's local space, so the result depends on
    /// the camera pose at the time of the call and costs one conversion per vertex.
    /// </summary>
    private void EncapsulateViewProjectedNode( Node node, AABB aabb )
    {
        List<NodeObject> nodeObjects = node.NodeObjects;

        for (int j = 0; j < nodeObjects.Count; j++)
        {
            NodeObject nodeObject = nodeObjects[j];

            // Inactive node objects and objects without a MeshFilter add nothing, but their child
            // nodes are still visited below.
            if (nodeObject.IsActive)
            {
                MeshFilter meshFilter = nodeObject.GetComponent<MeshFilter>();

                if (meshFilter != null)
                {
                    Vector3[] meshVertices = meshFilter.sharedMesh.vertices;
                    Transform nodeObjectTransform = nodeObject.transform;

                    for (int verticeIndex = 0; verticeIndex < meshVertices.Length; verticeIndex++)
                    {
                        Vector3 localTransformedVertex = m_transform.InverseTransformPoint(nodeObjectTransform.TransformPoint(meshVertices[verticeIndex]));

                        aabb.Encapsulate(localTransformedVertex);
                    }
                }
            }
        }

        List<Node> childNodes = node.Children;

        for (int i = 0; i < childNodes.Count; i++)
        {
            EncapsulateViewProjectedNode(childNodes[i], aabb);
        }
    }
}
