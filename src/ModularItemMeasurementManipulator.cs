/*
 * Shows and edits the distance between two chain controllers as a HUD measurement. Create builds
 * this component and a double arrow renderer, links both controllers' translate controllers in a
 * MeasurementController, and wraps everything in a Manipulator. Editing the label opens a popup
 * that all instances share. The popup is backed by an InspectedData object whose setters call back
 * here to change the length or the start controller's lock. The arrow is re-laid between the two
 * controller positions on Start, on OnEnable and on every OnChange, and it is destroyed together
 * with the manipulator.
 */
using System;

using UnityEngine;

using LORREDOR.Utils;
using LORREDOR.Input;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Renderer;
using LORREDOR.Manipulation.Controller;
using LORREDOR.UI.Interface;

using LORREDOR.Displayer.Modifier.ModularObject;

public class ModularItemMeasurementManipulator : MeasurementManipulator
{
    /// <summary>
    /// The start controller is one endpoint, and it also supplies the arrow's orientation axes and
    /// the lock state shown in the popup.
    /// </summary>
    private Controller m_startController;
    private Controller m_endController;

    private HUDArrowRenderer m_arrowRenderer;
    private Transform m_spriteTextTransform;

    private static InputEventListener m_inputEventListener;

    /// <summary>
    /// Static, so one popup serves every measurement; whichever label was edited last
    /// re-initializes it with its own data.
    /// </summary>
    private static HUDMeasurePopup m_measurePopup = new HUDMeasurePopup();
    private InspectedData m_inspectedData;
    /// <summary>
    /// Holds the values bound to the popup fields. The setters forward user edits to the owning
    /// manipulator and then raise OnPropertyChanged. Init writes the fields directly, so a refresh
    /// from the model fires no callbacks and cannot loop back into OnInspectedMeasureChanged.
    /// </summary>
    public class InspectedData : IInspectable
    {
        [UIControlAttributes.FloatField("guideline.3d.measure#requireUnit", 0, 100000, 1)]
        public float Measure {
            get { return m_measure; }
            set {
                m_measure = value;
                m_onMeasureChangedCallback?.Invoke(m_measure);
                OnPropertyChanged?.Invoke(this, null);
            }
        }

        [UIControlAttributes.CheckBox("guideline.3d.lockDistance")]
        public bool IsLocked {
            get { return m_isLocked; }
            set {
                m_isLocked = value;
                m_onLockChangedCallback?.Invoke(m_isLocked);
                OnPropertyChanged?.Invoke(this, null);
            }
        }

        public event EventHandler OnPropertyChanged;

        private float m_measure;
        private bool m_isLocked;

        private Action<float> m_onMeasureChangedCallback;
        private Action<bool> m_onLockChangedCallback;

        public InspectedData(Action<float> onMeasureChangedCallback, Action<bool> onLockChangedCallback)
        {
            m_onMeasureChangedCallback = onMeasureChangedCallback;
            m_onLockChangedCallback = onLockChangedCallback;
        }

        public void Init(float measure, bool isLocked)
        {
            m_measure = measure;
            m_isLocked = isLocked;
            OnPropertyChanged?.Invoke(this, null);
        }
    }

    public static Manipulator Create(string name, Transform parent, Controller startController, Controller endController, Vector3 displayPlaneNormal, int pixelSize, Color color, bool enableTextBillboarding)
    {
        // Manipulator
        Transform gameObjectTransform = new GameObject("manipulator").transform;
        if (gameObjectTransform == null)
        {
            Logger.LogError("SpriteText is undefined\n");
            return null;
        }
        // Unity runs Awake inside AddComponent, so m_inspectedData and the label edit handler
        // already exist after this line.
        ModularItemMeasurementManipulator manipulator = gameObjectTransform.gameObject.AddComponent<ModularItemMeasurementManipulator>();

        // Uses as, so a manipulator controller that is not a ConstrainedTranslateController is
        // passed on as null.
        LORREDOR.Manipulation.Controller.MeasurementController controller = new LORREDOR.Manipulation.Controller.MeasurementController(startController.Manipulator.Controller as ConstrainedTranslateController, endController.Manipulator.Controller as ConstrainedTranslateController);

        manipulator.Init(name, controller, displayPlaneNormal, pixelSize, color, enableTextBillboarding);
        manipulator.Label.EnableEdit = true;

        // Both controllers are set before the deferred Start, which reads their positions in
        // UpdateArrowRenderer.
        manipulator.m_startController = startController;
        manipulator.m_endController = endController;

        manipulator.m_arrowRenderer = HUDArrowRenderer.Create("arrow", ArrowType.Double, 0.02f, 0.1f, 0.2f, color, true);
        manipulator.m_arrowRenderer.EnableFixedSize(2, 8, 12);
        manipulator.m_arrowRenderer.ArrowMaxSizeRate = 0.4f;

        // The arrow lives under parent rather than under this object, which is why Destroy removes
        // it explicitly.
        manipulator.m_arrowRenderer.Transform.parent = parent;
        manipulator.m_arrowRenderer.Material.shader = GraphicsManager.GetInstance().m_selfIllumShader;

        // Sprite Text
        manipulator.m_spriteTextTransform = gameObjectTransform;
        manipulator.m_spriteTextTransform.parent = parent;

        // Callers get this wrapper rather than the component, with the measurement controller
        // registered on it.
        Manipulator LORREDOR_manipulator = new Manipulator(name, manipulator);
        LORREDOR_manipulator.AddController(controller);

        return LORREDOR_manipulator;
    }

    protected override void Awake()
    {
        base.Awake();

        m_inspectedData = new InspectedData(OnInspectedMeasureChanged, OnInspectedLockChanged);
        // Each label edit first copies the current length and lock into m_inspectedData, so the
        // popup opens on current values.
        Label.OnEdit += delegate {
            UpdateInspectedData();
            m_measurePopup.Init(m_inspectedData, null, false, "guideline.3d.modifyMeasure");
            m_measurePopup.Show = true;
        };
    }

    protected override void Start()
    {
        base.Start();

        if (m_inputEventListener == null)
        {
            m_inputEventListener = new InputEventListener(InputController.Main, "modifyItem");
        }

        UpdateArrowRenderer();
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Centers the arrow between the two controllers. It then turns the arrow so that its right
    /// vector follows the start controller's Axis and its forward vector follows its OrthoAxis, and
    /// rebuilds the mesh from the two world positions. For example, endpoints (0,0,0) and (2,0,0)
    /// put the transform at (1,0,0).
    /// </summary>
    private void UpdateArrowRenderer()
    {
        Vector3 startPosition = m_startController.WorldPosition;
        Vector3 endPosition = m_endController.WorldPosition;
        m_arrowRenderer.Transform.position = 0.5f * (startPosition + endPosition);
        // Starting from identity makes each call independent of the rotation left by the previous
        // call.
        m_arrowRenderer.Transform.localRotation = Quaternion.identity;

        Vector3 rendererVector = m_arrowRenderer.Transform.right;
        // Rotates about the cross product by the angle between the two vectors. When they point
        // opposite ways the cross product is zero and gives no axis, so a half turn about local up
        // flips right onto Axis instead.
        if (Vector3.Dot(rendererVector, this.m_startController.Axis) > -1.0f + Mathf.Epsilon)
            m_arrowRenderer.Transform.Rotate(Vector3.Cross(rendererVector, m_startController.Axis), Vector3.Angle(rendererVector, m_startController.Axis), Space.World);
        else
            m_arrowRenderer.Transform.Rotate(Vector3.up, 180.0f, Space.Self);

        rendererVector = m_arrowRenderer.Transform.forward;
        // Applies the same alignment to forward against OrthoAxis, after the first rotation.
        if (Vector3.Dot(rendererVector, this.m_startController.OrthoAxis) > -1.0f + Mathf.Epsilon)
            m_arrowRenderer.Transform.Rotate(Vector3.Cross(rendererVector, m_startController.OrthoAxis), Vector3.Angle(rendererVector, m_startController.OrthoAxis), Space.World);
        else
            m_arrowRenderer.Transform.Rotate(Vector3.up, 180.0f, Space.Self);

        m_arrowRenderer.UpdateMesh(new Vector3[] {startPosition, endPosition}, Space.World);
    }

    /// <summary>
    /// Converts the controller value for display. In mm mode it is scaled by 1000 and rounded, so
    /// 0.4567 gives 457. Otherwise it is scaled by 39.37008 without rounding, so 0.5 gives
    /// 19.68504.
    /// </summary>
    void UpdateInspectedData()
    {
        float inspectedMeasure = 0f;
        if(MeasurementManipulator.m_measureUnit == "mm")
        {
            inspectedMeasure = Mathf.Round(1000f * m_measurementController.Measure);
        }
        else
        {
            inspectedMeasure = 39.37008f * m_measurementController.Measure;
        }

        m_inspectedData.Init(inspectedMeasure, m_startController.ControllerChain.IsControllerLocked(m_startController));
    }

    void OnInspectedLockChanged(bool isLocked)
    {
        m_startController.ControllerChain.SetControllerLock(m_startController, isLocked);
    }

    /// <summary>
    /// Does the inverse of UpdateInspectedData: 0.001 per unit in mm mode, so 457 gives 0.457, and
    /// 0.0254 otherwise, so 19.68504 gives about 0.5.
    /// </summary>
    void OnInspectedMeasureChanged(float measure)
    {
        // Any lock on the start controller is cleared before the length is set, so the refresh
        // below shows it as unlocked.
        if (m_startController.ControllerChain.IsControllerLocked(m_startController))
        {
            m_startController.ControllerChain.SetControllerLock(m_startController, false);
        }

        if(MeasurementManipulator.m_measureUnit == "mm")
        {
            m_measurementController.Measure = 0.001f * measure;
        }
        else
        {
            m_measurementController.Measure = 0.0254f * measure;
        }

        // Re-reads the stored value, so the popup shows what the controller holds, rounded again
        // in mm mode.
        UpdateInspectedData();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // m_arrowRenderer is null until Create assigns it, so an earlier enable skips the arrow.
        if (m_arrowRenderer != null)
        {
            m_arrowRenderer.IsEnabled = true;
            UpdateArrowRenderer();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // The popup is shared, so disabling any measurement hides it, even when another
        // measurement opened it.
        m_measurePopup.Show = false;

        if (m_arrowRenderer != null)
        {
            m_arrowRenderer.IsEnabled = false;
        }
    }

    public override void OnChange(Manipulator manipulator, ManipulatorController controller)
    {
        base.OnChange(manipulator, controller);
        UpdateArrowRenderer();
    }

    public override void Destroy()
    {
        // Destroyed explicitly because the arrow is parented outside this object.
        Destroy(this.m_arrowRenderer.gameObject);
        base.Destroy();
    }
}
