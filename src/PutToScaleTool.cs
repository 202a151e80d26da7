/*
 * Lets the user draw a line between two snapped points on a picked node, shows its length, and
 * rescales the node so that line matches a length typed into a popup. Activate creates the tool;
 * Awake builds the arrow and label and reads the unit, and Start switches input to the rescale
 * mode. Update handles the first click, the live line, and the second click that opens the popup
 * through InspectablePopup. Typed values preview the scale live, tracked in
 * m_previouslyAppliedScale so it can be divided out again, and confirming reverts the preview and
 * issues a PutToScaleCommand.
 */
using System;

using UnityEngine;

using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;

/// <summary>
/// HUD tool rescaling a node from a length measured on it
/// </summary>
public class PutToScaleTool : MonoBehaviour
{
    /// <summary>
    /// Backs the measure popup: Measure holds the user's raw text, and setting Confirm to true
    /// parses it and runs the callbacks.
    /// </summary>
    public class InspectablePopup : IInspectable
    {
        bool m_confirm;

        private string m_currentMeasure;
        public string CurrentMeasure
        {
            get { return m_currentMeasure; }
            // The setter ignores assigned values, so the displayed measured length stays as built.
            set { }
        }

        private float m_measure;
        private string m_sMeasure;
        public string Measure
        {
            get { return m_sMeasure; }
            // Stores the text unparsed and notifies listeners with null arguments; parsing waits
            // for Confirm.
            set
            {
                m_sMeasure = value;

                if (OnPropertyChanged != null)
                    OnPropertyChanged(this, null);
            }
        }

        private Action<float> m_onMeasureChangedCallback;
        private Action<float> m_onConfirmMeasureChangedCallback;
        private UnitSystem m_lengthUnit;

        public bool Confirm
        {
            get
            {
                return m_confirm;
            }

            set
            {
                m_confirm = value;
                // The text is parsed to meters in the popup's unit. A NaN result keeps the
                // previous value, and an unchanged value skips the change callback. The confirm
                // callback runs on each true assignment with the current value.
                if (m_confirm == true)
                {
                    float parsedVal = MathUtils.ParseLengthToMeters(m_sMeasure, m_lengthUnit);
                    if (float.IsNaN(parsedVal) == false && m_measure != parsedVal)
                    {
                        m_measure = parsedVal;
                        if (m_onMeasureChangedCallback != null)
                        {
                            m_onMeasureChangedCallback(m_measure);
                        }
                    }
                    if (m_onConfirmMeasureChangedCallback != null)
                    {
                        m_onConfirmMeasureChangedCallback(m_measure);
                    }
                }
                if (OnPropertyChanged != null)
                    OnPropertyChanged(this, new EventArgs());
                // Reset after handling, so the getter always reads false and every later true
                // assignment is a new confirmation.
                m_confirm = false;
            }
        }


        public InspectablePopup(string sCurrentMeasure, float measure, UnitSystem lengthUnit, Action<float> onMeasureChangedCallback, Action<float> onConfirmMeasureChangedCallback)
        {
            m_currentMeasure = sCurrentMeasure;
            m_measure = measure;
            m_lengthUnit = lengthUnit;
            // The starting text is shown in millimeters for metric and in inches otherwise, and no
            // callback runs.
            if (lengthUnit == UnitSystem.Metric)
            {
                m_sMeasure = MathUtils.FormatLengthMetric(measure, MathUtils.MetricLengthFormat.Millimeters, false, false);
            }
            else
            {
                m_sMeasure = MathUtils.FormatLengthImperial(measure, false, MathUtils.ImperialLengthFormat.Inches);
            }
            m_onMeasureChangedCallback = onMeasureChangedCallback;
            m_onConfirmMeasureChangedCallback = onConfirmMeasureChangedCallback;
        }

        public event EventHandler OnPropertyChanged;

    }

    /// <summary>
    /// Create and return an instance of PutToScaleTool
    /// </summary>
    /// <returns>An instance of PutToScaleTool</returns>
    public static PutToScaleTool Activate()
    {
        // AddComponent runs Awake at once, and Start runs before the tool's first Update.
        GameObject obj = new GameObject("PutToScaleTool");
        PutToScaleTool tool = obj.AddComponent<PutToScaleTool>();

        return tool;
    }

    /// <summary>
    /// Destroy this instance
    /// </summary>
    public void Deactivate()
    {
        InputController.Main.SetActiveInputMode("default");
        if (m_measurePopup.Show)
        {
            m_measurePopup.Show = false;
        }
        if (m_node != null)
        {
            // Without a confirmed command, the live preview scale is divided back out of the node.
            if (!m_hasConfirmedChange)
            {
                ResetNodeScale();
            }
            // Bounds are refreshed for the changed scale, and the node is reselected if it was
            // selected when it was picked.
            Pickable pickable = m_node.GetFirstVisibleNodeObjectInLayer(LORREDOR.Displayer.Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
                if (m_nodeWasSelected == true)
                {
                    pickable.Select();
                }
            }
        }
        if (_label != null && !_label.Equals(null))
        {
            _label.Dispose();
        }
        Destroy(m_scaleLine);
        Destroy(gameObject);
    }

    /// <summary>
    /// Initialize this instance
    /// </summary>
    private void Awake()
    {
        m_node = null;
        m_nodeWasSelected = false;
        m_transform = transform;
        // The arrow and label stay hidden until the first click on a node.
        m_scaleLine = HUDArrowRenderer.Create("arrow", ArrowType.Double, 0.02f, 0.1f, 0.2f, PutToScaleTool.m_onNodeColor, true);
        m_scaleLine.EnableFixedSize(2.0f, 8.0f, 12.0f);
        m_scaleLine.Transform.parent = m_transform;
        m_scaleLine.Material.shader = GraphicsManager.GetInstance().m_selfIllumOverlayShader;
        m_scaleLine.IsEnabled = false;
        _label = UIMainController.Instance.MeasureLabelController.Create();
        _label.Color = PutToScaleTool.m_onNodeColor;
        _label.DrawInFront = true;
        _label.IsEnabled = false;
        m_nodeIsPicked = false;
        m_hasConfirmedChange = false;
        m_previouslyAppliedScale = 1.0f;

        // These statics are filled by the first instance and reused by later ones.
        if (PutToScaleTool.m_manipulationManager == null)
        {
            PutToScaleTool.m_manipulationManager = ManipulationsManager.GetInstance();
        }
        if (PutToScaleTool.m_camera == null)
        {
            PutToScaleTool.m_camera = CameraController.Main.Camera;
        }
        string measureUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
        // Only "mm" selects metric; any other unit string selects imperial.
        if (measureUnit == "mm")
        {
            m_lengthUnit = UnitSystem.Metric;
        }
        else
        {
            m_lengthUnit = UnitSystem.Imperial;
        }
    }

    /// <summary>
    /// Start the tool
    /// </summary>
    private void Start()
    {
        // The listener receives events in the text editing mode as well as in the rescale mode set
        // next.
        m_inputEventListener = new InputEventListener(InputController.Main, "rescaleItem");
        m_inputEventListener.AddInputModeToListen("textEdit");
        InputController.Main.SetActiveInputMode("rescaleItem");
    }

    /// <summary>
    /// Per frame update of this instance
    /// </summary>
    private void Update()
    {
        if (m_inputEventListener.GetInputEvent(InputEventType.KeyUp, KeyCode.Escape) == true)
        {
            GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
        }

        // Clicks and line tracking stop while the popup is open.
        if (!m_measurePopup.Show)
        {
            if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left) == true)
            {
                // First click: it needs a picked node with a non-negative id, and it starts the
                // line at the snap point.
                if (m_scaleLine.IsEnabled == false)
                {
                    if (m_manipulationManager.ThickPickedNode != null && m_manipulationManager.ThickPickedNode.m_id >= 0)
                    {
                        // Switching to another node first undoes any preview scale on the old one.
                        // A selected node is unselected while it is measured and reselected by
                        // Deactivate.
                        if (m_node != m_manipulationManager.ThickPickedNode)
                        {
                            if (m_node != null)
                                ResetNodeScale();

                            m_node = m_manipulationManager.ThickPickedNode;

                            Pickable pickable = m_node.GetFirstVisibleNodeObjectInLayer(LORREDOR.Displayer.Layers.LayerDefines.allPickablesMask) as Pickable;
                            if (pickable != null)
                            {
                                if (pickable.Selected == true)
                                {
                                    m_nodeWasSelected = true;
                                    pickable.Unselect();
                                }
                            }
                        }

                        if (m_node != null)
                        {
                            m_scaleLine.IsEnabled = true;
                            if (_label != null && !_label.Equals(null))
                            {
                                _label.IsEnabled = true;
                            }
                            m_startPoint = m_manipulationManager.ThickPickingSnapPoint;
                            m_endPoint = m_startPoint;
                        }
                    }
                }
                else
                {
                    // The second click counts only on the same node; it hides the line, fixes the
                    // end point and opens the popup.
                    if (m_manipulationManager.ThickPickedNode == m_node)
                    {
                        m_scaleLine.IsEnabled = false;
                        if (_label != null && !_label.Equals(null))
                        {
                            _label.IsEnabled = false;
                        }
                        Vector3 mousePos = UIMainController.Instance.Cursor.MousePosition;
                        m_endPoint = GetPickPoint();

                        float m_currentMeasure = (m_endPoint - m_startPoint).magnitude;

                        string sCurrentMeasure = String.Empty;

                        if (m_lengthUnit == UnitSystem.Metric)
                        {
                            sCurrentMeasure = MathUtils.FormatLengthMetric(m_currentMeasure, MathUtils.MetricLengthFormat.Millimeters, true, true);
                        }
                        else
                        {
                            sCurrentMeasure = MathUtils.FormatLengthImperial(m_currentMeasure, false, MathUtils.ImperialLengthFormat.Feet);
                        }

                        // Parsing the formatted text back, with every 'm' stripped, makes the
                        // popup start from the displayed length rather than the raw distance.
                        m_currentMeasure = MathUtils.ParseLengthToMeters(sCurrentMeasure.Replace("m", string.Empty), m_lengthUnit);

                        InspectablePopup popup = new InspectablePopup(sCurrentMeasure, m_currentMeasure, m_lengthUnit, OnMeasureChanged, OnConfirmMeasureChanged);
            
                        m_measurePopup.Init(popup, null, false, "guideline.3d.putToScale.popup.title");
                        m_measurePopup.Show = true;
                    }
                }
            }

            // While the line is shown, its end follows the snapped pick point each frame, and the
            // arrow sits at the midpoint of the two points.
            if (m_scaleLine.IsEnabled && m_manipulationManager.ThickPickedNode != null)
            {
                m_endPoint = GetPickPoint();
                //update arrow position
                Vector3 center = 0.5f * (m_startPoint + m_endPoint);
                m_scaleLine.Transform.position = center;
                m_scaleLine.UpdateMesh(new Vector3[] { m_startPoint, m_endPoint });

                if (m_manipulationManager.ThickPickedNode == m_node)
                {
                    // The flag makes the color change only when the pointer moves onto or off the
                    // node: blue on it, red off it.
                    if (m_nodeIsPicked == false)
                    {
                        m_nodeIsPicked = true;
                        m_scaleLine.Color = m_onNodeColor;
                        if (_label != null && !_label.Equals(null))
                        {
                            _label.Color = m_onNodeColor;
                        }
                    }
                }
                else
                {
                    if (m_nodeIsPicked == true)
                    {
                        m_nodeIsPicked = false;
                        m_scaleLine.Color = m_outOfNodeColor;
                        if (_label != null && !_label.Equals(null))
                        {
                            _label.Color = m_outOfNodeColor;
                        }
                    }
                }

                Vector3 lineVector = m_endPoint - m_startPoint;
                float m_currentMeasure = lineVector.magnitude;
                lineVector = lineVector / m_currentMeasure;
                string sCurrentMeasure = String.Empty;

                if (m_lengthUnit == UnitSystem.Metric)
                {
                    sCurrentMeasure = MathUtils.FormatLengthMetric(m_currentMeasure, MathUtils.MetricLengthFormat.Millimeters, true, true);
                }
                else
                {
                    sCurrentMeasure = MathUtils.FormatLengthImperial(m_currentMeasure, false, MathUtils.ImperialLengthFormat.Feet);
                }
                // The label uses the same unit formatting as the popup and spans the line.
                if (_label != null && !_label.Equals(null))
                {
                    _label.Text = sCurrentMeasure;
                    _label.StartPosition = m_startPoint;
                    _label.EndPosition = m_endPoint;
                }
            }
        }
    }

    /// <summary>
    /// Snaps the current pick point toward the node's local axes through the start point. The
    /// offset from the start is taken into node space, each component below its axis threshold is
    /// zeroed, and the result is mapped back. Example: a local offset of (0.5, 0.003, 0.2) with
    /// thresholds of 0.01 becomes (0.5, 0, 0.2), keeping the line parallel to the node's local XZ
    /// plane.
    /// </summary>
    private Vector3 GetPickPoint()
    {
        Vector3 cur_point = m_manipulationManager.ThickPickingSnapPoint;

        Vector3 worldSnapThreshold = Vector3.zero;
        // The thresholds turn the pixel snap distance into world lengths at the current point, one
        // per axis.
        float pixSnapThreshold = m_manipulationManager.ThickPickingSnapPixelThreshold;

        worldSnapThreshold.x = MiscUtils.WorldSnapThresholdAtPoint(cur_point, Vector3.right, pixSnapThreshold, m_camera);
        worldSnapThreshold.y = MiscUtils.WorldSnapThresholdAtPoint(cur_point, Vector3.up, pixSnapThreshold, m_camera);
        worldSnapThreshold.z = MiscUtils.WorldSnapThresholdAtPoint(cur_point, Vector3.forward, pixSnapThreshold, m_camera);
        Vector3 v1 = cur_point - m_startPoint;
        v1 = m_node.Transform.InverseTransformDirection(v1);
        //************  LINE BY LINE SNAPPING  ************//
        int snapFlag = 0;
        // ray offset x 
        if (Mathf.Abs(v1.x) < worldSnapThreshold.x)
        {
            snapFlag++;
            v1.x = 0;
        }
        // ray offset y 
        if (Mathf.Abs(v1.y) < worldSnapThreshold.y)
        {
            snapFlag++;
            v1.y = 0;
        }
        // ray offset z 
        if (Mathf.Abs(v1.z) < worldSnapThreshold.z)
        {
            snapFlag++;
            v1.z = 0;
        }
        // when at least one axis offset has been applied, result is adjusted
        if(snapFlag > 0) cur_point = m_startPoint + m_node.Transform.TransformDirection(v1);
        // With no axis snapped, the raw snap point is returned unchanged.
        return cur_point;
    }
    /// <summary>
    /// Scales the node so the drawn length becomes the typed one, relative to what is already
    /// previewed. Example: with a drawn length of 2 m, typing 3 gives a factor of 1.5 and
    /// multiplies the scale by 1.5; typing 4 next gives a factor of 2 and multiplies by 2/1.5, so
    /// the total is 2. A zero-length line gives NaN or infinity and is ignored.
    /// </summary>
    private void OnMeasureChanged(float measure)
    {
        float factor = measure / (m_endPoint - m_startPoint).magnitude;

        if (float.IsNaN(factor) == false && float.IsInfinity(factor) == false)
        {
            float applyFactor = factor / m_previouslyAppliedScale;
            
            Logger.Log("Rescale factor : " + factor + "\n");

            m_node.AssetLocalScale *= applyFactor;
            m_previouslyAppliedScale = factor;
        }
    }
    /// <summary>
    /// Called when the user confirms its measurement
    /// </summary>
    /// <param name="measure">New chosen measure</param>
    private void OnConfirmMeasureChanged(float measure)
    {
        // The same absolute factor as the preview, taken before the preview scale is divided out,
        // so the command starts from the unscaled node.
        float factor = measure / (m_endPoint - m_startPoint).magnitude;

        Logger.Log("Rescale factor : " + factor + "\n");
        
        //Revert scale edition changes not to see live adaption
        m_node.AssetLocalScale *= (1.0f / m_previouslyAppliedScale);

        if (float.IsNaN(factor) == false && float.IsInfinity(factor) == false)
        {     
            // The command receives the node and factor; marking the change confirmed stops
            // Deactivate and OnQuitPopup from reverting the scale.
            CommandManager.GetInstance().SetCommand<LORREDOR.Displayer.Commands.PutToScaleCommand>(m_node, factor);
            m_hasConfirmedChange = true;
        }

        if (m_measurePopup.Show == true)
        {
            m_measurePopup.Show = false;
        }
        // Returns to select mode after confirming, even when the factor was invalid.
        GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
    }

    /// <summary>
    /// Hides the line and label and undoes any unconfirmed preview.
    /// </summary>
    private void OnQuitPopup()
    {
        if (m_scaleLine != null)
        {
            m_scaleLine.IsEnabled = false;
        }
        if (_label != null && !_label.Equals(null))
        {
            _label.IsEnabled = false;
        }
        if (m_node != null && m_hasConfirmedChange == false)
        {
            ResetNodeScale();
        }
    }

    /// <summary>
    /// Divides out the whole preview and resets it to 1, so a second call changes nothing; for
    /// example, a preview of 2 multiplies the scale by 0.5.
    /// </summary>
    private void ResetNodeScale()
    {
        if (m_node != null)
        {
            m_node.AssetLocalScale *= (1.0f / m_previouslyAppliedScale);
            m_previouslyAppliedScale = 1.0f;
        }
    }

    /// <summary>
    /// The popup is created with the tool and reused for each measurement.
    /// </summary>
    private HUDMeasurePopup m_measurePopup = new HUDMeasurePopup();

    private Node m_node;
    private bool m_nodeWasSelected;
    /// <summary>
    /// Static, so all instances share the camera cached by the first Awake.
    /// </summary>
    private static Camera m_camera = null;
    private Transform m_transform;
    private HUDArrowRenderer m_scaleLine;
    private IMeasureLabel _label;
    private InputEventListener m_inputEventListener;
    private Vector3 m_startPoint;
    private Vector3 m_endPoint;
    static ManipulationsManager m_manipulationManager;
    static private Color m_onNodeColor = Color.blue;
    static private Color m_outOfNodeColor = Color.red;
    private bool m_nodeIsPicked;
    /// <summary>
    /// Static, although each Awake rewrites it from the user's unit.
    /// </summary>
    private static UnitSystem m_lengthUnit;
    /// <summary>
    /// The absolute factor currently previewed on the node; 1 means no preview.
    /// </summary>
    private float m_previouslyAppliedScale;
    private bool m_hasConfirmedChange;
}
