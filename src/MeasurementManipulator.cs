/*
 * Displays a length label between the start and end controllers of a MeasurementController. Init
 * styles the label, registers this object as a listener and turns it to face along the negated
 * plane normal. Each controller change calls OnChange, which reformats the measured length in the
 * user's unit and rotates the object so that its local X axis follows the line between the
 * controllers. Update copies the offset positions of both controllers into the label every frame.
 * The label is created lazily by the Label getter, so Init must run before Start or Update, which
 * use _label directly.
 */
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Renderer;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using UnityEngine;

public class MeasurementManipulator : MonoBehaviour, IManipulatorRenderer, IManipulatorControllerListener
{
    protected Manipulator m_manipulator;
    protected MeasurementController m_measurementController;
    protected Vector3 m_controllersAxisCenter;
    private float m_controllersAxisLength;
    private IMeasureLabel _label;
    /// <summary>
    /// Creates the label on first access, and sets DrawInFront to true on every read.
    /// </summary>
    public IMeasureLabel Label 
    {
        get
        {
            if (_label == null)
            {
                _label = UIMainController.Instance.MeasureLabelController.Create();
            }
            _label.DrawInFront = true;
            return _label;
        }
    }

    /// <summary>
    /// Static, so all instances share the unit, and the first Awake resolves it.
    /// </summary>
    protected static string m_measureUnit = null;


    public void Init(string name, MeasurementController measurementController, Vector3 displayPlaneNormal, int pixelSize, Color color, bool drawInFront)
    {
        // Reading through Label creates the label, and the next lines then use _label. The
        // drawInFront argument replaces the true that the getter sets.
        Label.DrawInFront = drawInFront;
        _label.PixelSize = pixelSize;
        _label.Color = color;
        m_measurementController = measurementController;
        m_measurementController.AddListener(this);
        SetDisplayPlaneNormal(displayPlaneNormal);
    }

    public virtual void OnEnable()
    {
        enabled = true;
        if (_label != null) { _label.IsEnabled = true; }
    }

    public virtual void OnDisable()
    {
        enabled = false;
        if (_label != null) { _label.IsEnabled = false; }
    }

    public void SetDisplayPlaneNormal(Vector3 displayPlaneNormal)
    {
        Vector3 targetOrientation = -displayPlaneNormal;
        Vector3 orientation = transform.forward;
        // Rotates forward onto the negated normal along the shortest arc. When the two vectors are
        // nearly opposite (dot at most -1 + dotEpsilon), the cross product is close to zero and
        // gives no usable axis, so the object turns 180 degrees about its up axis instead.
        if (Vector3.Dot(orientation, targetOrientation) > -1.0f + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(orientation, targetOrientation);
            Vector3 axis = Vector3.Cross(orientation, targetOrientation);
            transform.Rotate(axis, angle, Space.World);
        }
        else
        {
            transform.Rotate(transform.up, 180.0f);
        }
    }

    protected virtual void Awake()
    {
        // Falls back to "mm" when there is no GuidelineManager. Any unit other than "mm" is
        // formatted in imperial feet.
        if (m_measureUnit == null)
        {
            if (GuidelineManager.GetInstance() != null)
            {
                m_measureUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
            }
            else
            {
                m_measureUnit = "mm";
            }
        }
    }

    protected virtual void Start()
    {
        // Shows a measure before the first change event arrives.
        UpdateMeasure();
    }

    protected virtual void Update()
    {
        _label.StartPosition = m_measurementController.Start.ControlledTransformPositionWithOffset;
        _label.EndPosition = m_measurementController.End.ControlledTransformPositionWithOffset;
    }

    private void UpdateMeasure()
    {
        string m;
        if (m_measureUnit == "mm")
        {
            m = MathUtils.FormatLengthMetric(m_measurementController.Measure, MathUtils.MetricLengthFormat.Millimeters, true, true);
        }
        else
        {
            m = MathUtils.FormatLengthImperial(m_measurementController.Measure, true, MathUtils.ImperialLengthFormat.Feet);
        }

        _label.Text = m;

        Vector3 controllersAxis = m_measurementController.End.ControlledTransform.position - m_measurementController.Start.ControlledTransform.position;
        m_controllersAxisLength = controllersAxis.magnitude;

        // An axis shorter than 0.001 keeps the previous orientation and center, which avoids
        // dividing by a near-zero length.
        if (m_controllersAxisLength > 0.001f)
        {
            // Midpoint of the two controlled positions: for example, (0,0,0) and (2,0,0) give
            // (1,0,0).
            m_controllersAxisCenter = 0.5f * (m_measurementController.Start.ControlledTransform.position + m_measurementController.End.ControlledTransform.position);

            Vector3 normalizedControllersAxis = controllersAxis / m_controllersAxisLength;
            Vector3 localAxisX = transform.right;

            // Uses the same shortest-arc rotation as SetDisplayPlaneNormal, but aligns the right
            // axis with the line between the controllers. It turns 180 degrees when the two are
            // nearly opposite.
            if (Vector3.Dot(localAxisX, normalizedControllersAxis) > -1.0f + MathUtils.dotEpsilon)
            {
                float angle = Vector3.Angle(localAxisX, normalizedControllersAxis);
                Vector3 axis = Vector3.Cross(localAxisX, normalizedControllersAxis);
                transform.Rotate(axis, angle, Space.World);
            }
            else
            {
                transform.Rotate(transform.up, 180.0f, Space.World);
            }

            // The label normal follows forward after the rotation.
            _label.Normal = transform.forward;
        }
    }

    #region IManipulatorControllerListener

    #region IManipulatorControllerListener Members

    public virtual void OnChange(Manipulator manipulator, ManipulatorController controller)
    {
        UpdateMeasure();
    }

    #endregion

    #endregion

    #region IManipulatorRenderer interface

    #region IManipulatorRenderer Members

    public Manipulator Manipulator
    {
        get
        {
            return m_manipulator;
        }

        set
        {
            m_manipulator = value;
        }
    }

    public virtual void Destroy()
    {
        // Unity destroys the GameObject at the end of the frame, so the label is still disposed
        // within this call.
        Destroy(gameObject);

        _label.Dispose();
    }

    #endregion

    #endregion
}
