using LORREDOR;
using LORREDOR.UI.Interface;
using UnityEngine;

/// <summary>
/// Canvas camera, for 2D canvas overlay rendering. Serialized to be retrived during preload on the USL webplayer.
/// </summary>
public class CanvasCameraController : MonoBehaviour {
    /// <summary>
    /// Had this class been initialized once?
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// Static instance of this class.
    /// </summary>
    private static CanvasCameraController m_instance = null;

    /// <summary>
    /// The camera assigned to this component.
    /// </summary>
    private Camera m_camera;

    /// <summary>
    /// The Transform assigned to this component.
    /// </summary>
    private Transform m_transform;

    /// <summary>
    /// The Canvas assigned somewhere in hierarchy of this component.
    /// </summary>
    private Canvas m_canvas;

    /// <summary>
    /// The RectTransform assigned somewhere in hierarchy of this component.
    /// </summary>
    private RectTransform m_canvasRectTransform;

    public static CanvasCameraController Instance
    {
        get { return m_instance; }
    }

    public Canvas Canvas
    {
        get { return m_canvas; }
    }

    public RectTransform CanvasRectTransform
    {
        get { return m_canvasRectTransform; }
    }

    public Camera Camera
    {
        get { return m_camera; }
    }
    
    /// <summary>
    /// Init member variables and register static instance.
    /// </summary>
    private void Awake()
    {
        // A second instance logs an error and stops here, so the first one stays as Instance and
        // this one's fields stay null.
        if (m_instance != null)
        {
            Logger.LogError("There is already an instance of CanvasCameraController");
            return;
        }
        m_instance = this;

        // Retrieve this object's camera componant
        m_camera = GetComponent<Camera>();

        // Retrieve this object's transform componant
        m_transform = GetComponent<Transform>();

        // Retrieve this object's canvas componant, on child gameobject.
        m_canvas = GetComponentInChildren<Canvas>();
        if (m_canvas == null)
        {
            Logger.LogError("Unable to find canvas");
            // Without a canvas, m_canvasRectTransform stays null.
            return;
        }

        // Retrieve this object's canvasRectTransform componant, on canvas gameobject.
        m_canvasRectTransform = (m_canvas.transform as RectTransform);
    }

    /// <summary>
    /// Init rendering only when ScreenSize is known.
    /// </summary>
    private void Init()
    {
        UIMainController.OnSetScreenSize += OnScreenSizeChanged;
        
        // The current screen size is applied at once, not only on later changes.
        OnScreenSizeChanged(new Vector2(UIMainController.RealScreenWidth, UIMainController.RealScreenHeight));

        m_initialized = true;
    }

    /// <summary>
    /// Wait for screen size to be known.
    /// </summary>
    private void Update()
    {
        if (!m_initialized)
        {
            Init();
            // Disabling the component stops Update, so Init runs only once.
            enabled = false;
        }
    }

    /// <summary>
    /// Unbind Screen Size update event.
    /// </summary>
    private void Destroy()
    {
        // This is a private helper, not Object.Destroy. It unsubscribes from the static event so
        // the event no longer calls into a destroyed component.
        UIMainController.OnSetScreenSize -= OnScreenSizeChanged;
    }

    private void OnDestroy()
    {
        Destroy();
    }

    /// <summary>
    /// Called when screen size changes, to adjust canvas rendering pixel per pixel.
    /// </summary>
    /// <param name="screenSize"></param>
    public void OnScreenSizeChanged(Vector2 screenSize)
    {
        // screenSize.y = newSize in number of pixels height. Y is dynamic. We adapt the width to fit the screen ratio.
        m_camera.orthographicSize = 0.5f * screenSize.y;
        // A screen height of zero would divide by zero here.
        m_camera.aspect = screenSize.x / screenSize.y;

        // Adapt the quad size to match the camera size
        m_canvasRectTransform.sizeDelta = screenSize;

        // newWorldSize in meters. The camera has a free height of 1m in world coordinates.
        float scale = 2f * m_camera.orthographicSize / screenSize.y;
        // The scale always equals 1 because orthographicSize is half the height. For a 1024x768
        // screen, orthographicSize is 384, so 2 * 384 / 768 = 1. One canvas unit then maps to one
        // world unit, and the camera moves up 384 and right 512.
        m_canvasRectTransform.localScale = new Vector3(scale, scale, scale);

        // Calibrate the camera's rendering to the new screen ratio.
        m_transform.position = m_camera.orthographicSize * m_transform.up + m_camera.orthographicSize * m_camera.aspect * m_transform.right;

        // SetNearClip just behind the canvas plane rendered in the left corner. Quad is at 0,0,0. It must be in front of the camera
        m_canvasRectTransform.localPosition = (m_camera.nearClipPlane + 0.01f) * m_transform.forward;
    }
}
