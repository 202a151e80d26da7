/*
 * Shows a rotation disc, an arrow along the rotation axis, two cross lines and an angle label
 * around the first selected node. It turns every selected node about the gizmo's up axis through
 * that node's center. The angle is kept in two parts: a committed base (m_currentAngle) and a
 * pending change (m_newAngle). Their sum drives the disc fill and the label. RotateBy sets the
 * pending part and rotates the nodes, Apply folds it into the base, and a value typed into the
 * label goes through a RotateCommand. A selection change while in Rotate mode starts the gizmo
 * again on the new selection.
 */
using UnityEngine;
using System.Collections.Generic;

using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Modifier;
using LORREDOR.UI.Interface;

[UnityEngine.AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/RotateGizmo")]
public class RotateGizmo : ManipGizmo
{
    //==============================================================

    public float                m_pixelDiscRadius = 150;        //  In pixel
    public float                m_pixelArrowLength = 150;       //  In pixel
    /// <summary>
    /// Arrow-head size in screen pixels; Update adds it to projected screen points.
    /// </summary>
    public float                m_arrowSize = 10f;
    public Color                m_discContourColor = Color.green;
    public Color                m_arrowColor = Color.green;

    HUDDiscRenderer             m_discHudRenderer;
    Camera                      m_camera;
    Node                        m_nodeToFollow;
    List<Node>                  m_nodesToRotate = new List<Node>();
    float                       m_discFillRate;      // Disc fill ratio in [0,1]
    bool                        m_discFillClockwise; //  orientation flag to fit with rotation value
    /// <summary>
    /// Pending change since the last Apply. RotateBy overwrites it rather than adding to it.
    /// </summary>
    float                       m_newAngle;
    float                       m_currentAngle;
    IMeasureLabel               _label;
    HUDMeasurePopup             _popup = new HUDMeasurePopup();

    //==============================================================

    public float EntireAngle(){return m_currentAngle + m_newAngle;}

    private static RotateGizmo m_instance;

    public static RotateGizmo GetInstance()
    {
        return m_instance;
    }

    public override void Awake()
    {
        base.Awake();
        if (m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            Logger.LogError("Rotate gizmo must be a singleton!\n");
        }

        // Registered on every instance, including a duplicate that logged the singleton error.
        ManipulationsManager.GetInstance().AddOnSelectionChangedCallback(OnSelectionChanged);
    }

    public void Start()
    {
        m_discHudRenderer = GetComponentInChildren<HUDDiscRenderer>();
        if (m_discHudRenderer == null)
            Logger.LogError("Unable to find disc renderer in Rotate Gizmo!\n");

        m_camera = CameraController.Main.Camera;
 
        // Called here, not only from base.Awake, because the override skips everything until the
        // disc renderer is found.
        Deactivate();
    }

    //==============================================================

    public void Update()
    {
        float z = m_camera.nearClipPlane;
        var upDirection = m_transform.up;
        var rightDirection = m_transform.right;
        var forwardDirection = m_transform.forward;
        float metricRadius = (m_camera.ScreenToWorldPoint(new Vector3(m_pixelDiscRadius, 0, z)) - m_camera.ScreenToWorldPoint(new Vector3(0, 0, z))).magnitude;
        // Near-plane length scaled to the gizmo's distance so the disc keeps m_pixelDiscRadius
        // pixels on screen, as in MoveGizmo.
        float currentRadius = metricRadius * (m_transform.position - m_camera.transform.position).magnitude / z;

        upDirection = m_transform.up; // Should be inutile,but sometimes transform.up don't point on the rotate axis...
        // Circle in the plane of right and forward, so it lies perpendicular to the up rotation
        // axis, drawn with 32 segments.
        LORREDOR.Utils.DrawUtils.DrawCircle
        (
            m_transform.position,
				rightDirection,
                forwardDirection, 
 			currentRadius,
                32, 
			m_discContourColor,
            true,
                false
        );

        m_discHudRenderer.m_clockWise = m_discFillClockwise;
        m_discHudRenderer.m_radius = currentRadius;
        m_discHudRenderer.UpdateMesh(m_discFillRate); // Changes the fill of the disc

        float metricLength = (m_camera.ScreenToWorldPoint(new Vector3(m_pixelArrowLength, 0, z)) - m_camera.ScreenToWorldPoint(new Vector3(0, 0, z))).magnitude;
        float currentLength = metricLength * (m_transform.position - m_camera.transform.position).magnitude / z;
        // The arrow
        Vector3 A = m_transform.position;
        Vector3 B = A + currentLength * upDirection;
        Vector3 screenPoint_A = m_camera.WorldToScreenPoint(A); // It's out of the screen if this point isn't visible on screen
        Vector3 screenPoint_B = m_camera.WorldToScreenPoint(B);
        Vector3 screenAB = screenPoint_A - screenPoint_B;
        Vector3 orthogonalAB;

        screenAB.z = 0;
        // Arrow is skipped when its projection is about zero length, that is, when looking
        // straight down the axis.
        if(screenAB.sqrMagnitude > Mathf.Epsilon)
        {
            screenAB.Normalize();
            orthogonalAB = Vector3.Cross(screenAB, Vector3.forward); // A base vector for the arrow head (2d space)
            LORREDOR.Utils.DrawUtils.DrawLine(A, B, m_arrowColor, true);
            // Head point set m_arrowSize pixels back from the tip along the shaft and half that to
            // the side. Its mirror below forms the other side of the V.
            Vector3 X = screenPoint_B + m_arrowSize * screenAB + 0.5f * m_arrowSize * orthogonalAB;
            LORREDOR.Utils.DrawUtils.DrawLine(B, m_camera.ScreenToWorldPoint(X), m_arrowColor, true); // Left part of the arrow head
            X = screenPoint_B + m_arrowSize * screenAB - 0.5f * m_arrowSize * orthogonalAB;
            LORREDOR.Utils.DrawUtils.DrawLine(B, m_camera.ScreenToWorldPoint(X), m_arrowColor, true); // Right part of the arrow head
        }

        // The axis
        LORREDOR.Utils.DrawUtils.DrawLine(A - currentRadius * rightDirection, A + currentRadius * rightDirection, Color.red, true);
        LORREDOR.Utils.DrawUtils.DrawLine(A - currentRadius * forwardDirection, A + currentRadius * forwardDirection, Color.blue, true);

            var middle = base.transform.position + rightDirection * currentRadius;
            // Right-hand radius rotated by half the total angle, so the label sits mid-arc. For
            // example, a total of 90° puts it at 45°.
            middle = Quaternion.AngleAxis(EntireAngle() * 0.5f, upDirection) * (middle - base.transform.position);
            // Small world-up lift so the label does not sit in the disc plane itself.
            middle = middle + 0.015f * Vector3.up;
            var start = base.transform.position;

            _label.StartPosition = start;
            _label.EndPosition = base.transform.position + middle;
            // Text is the total angle to one decimal place with a degree sign. It reads _label, so
            // AddMeasure must have run first.
            _label.Text = EntireAngle().ToString("F1") + "°";
    }

    //==============================================================
    public override bool Activate()
    {
        //	End current apply process
        if (gameObject.activeSelf && m_nodeToFollow != null)
        {
            Deactivate();
        }
        m_nodesToRotate = ManipulationsManager.GetInstance().SelectedNodes;
        if (m_nodesToRotate == null || m_nodesToRotate.Count == 0)
        {
            return false;
        }
        if (m_discHudRenderer != null)
        {
            // Starts each session from zero; UpdateGizmo(0) below also clears the pending part.
            m_currentAngle = 0;
            m_discFillRate = 0;
            SetCentralNode(m_nodesToRotate[0]); // We just take the first selected node (the other ones follow it)
            AddMeasure();
            UpdateGizmo(0);
            // Draws the disc and places the label straight away, so the first frame shows them in
            // place.
            Update();   // Mandatory
	        return true;
        }
        return false;
    }

    /// <summary>
    /// Adds newAngle to the shown angle and commits it without rotating any node. It then
    /// re-centres on the followed node and makes the gizmo and disc visible.
    /// </summary>
    public void UpdateGizmo(float newAngle)
    {
        UpdateAngleBy(newAngle);
        Apply();
        m_transform.position = m_nodeToFollow.Transform.position;
        base.Activate();
        (m_discHudRenderer).gameObject.SetActive(true);
    }

    public void HideGizmo()
    {
        base.Deactivate();
        (m_discHudRenderer).gameObject.SetActive(false);
    }

    public override void Deactivate()
    {
        if (m_discHudRenderer != null)
        {
            HideGizmo();
            m_nodeToFollow = null;
            if (_label != null)
            {
                _label.Dispose();
                _label = null;
            }
            m_currentAngle = 0;
            m_newAngle = 0;
            m_discFillRate = 0;
        }
    }

    //========================================================
    public void SetCentralNode(Node dragRefenceNode)
    {
        if (dragRefenceNode == null) 
        {
            return;
        }

        if (m_nodeToFollow == dragRefenceNode)
        {
            return;
        }

        // Takes the node's rotation too, so the gizmo's up, the rotation axis, matches the node's
        // up.
        m_nodeToFollow = dragRefenceNode;
        m_transform.position = m_nodeToFollow.Transform.position;
        m_transform.rotation = m_nodeToFollow.Transform.rotation;
    }

    //========================================================

    public void RotateBy( float angle ) // Values by which we rotate the nodes
    {
        UpdateAngleBy(angle);
        CallNodesRotation();
    }

    private void UpdateAngleBy(float angle)
    {
        { // update rotation and fill rate using current disc fill state
            m_newAngle = angle;
            // Keeps the total within (-360, 360). For example, a base of 30 and an angle of 420
            // reduce to 60, giving a total of 90.
            while (EntireAngle() >= 360)
            {
                m_newAngle -= 360;
            }
            while (EntireAngle() <= -360)
            {
                m_newAngle += 360;
            }
            // Fill is the fractional part of |total|/360. A negative total fills clockwise; for
            // example, -20° gives about 0.056 clockwise.
            m_discFillRate = EntireAngle() / 360; // Changes the fill

            if (EntireAngle() < 0)
            {
                // switch to clockwise filling
                m_discFillRate = -m_discFillRate;
                m_discFillRate -= Mathf.Floor(m_discFillRate); // Fit to range [0,1]
                if (!m_discFillClockwise)
                {
                    m_discFillClockwise = true;
                }
            }
            else
            {
                m_discFillRate -= Mathf.Floor(m_discFillRate);
                if (m_discFillClockwise)
                {
                    m_discFillClockwise = false;
                }
            }
        }
    }

    private void CallNodesRotation()
    {
        for (int i = 0; i < m_nodesToRotate.Count; ++i)
        {
            // Any drag in progress is reset before the rotation so it doesn't work against the new
            // transform.
            if (ManipulationsManager.GetInstance().IsDragEnabled)       //We block the previous drag (if it exists)
            {
                DragableNode dragableNode = m_nodesToRotate[i] as DragableNode;
                if (dragableNode != null)
                dragableNode.ResetDrag();
            }

            // Perform rotation.
            Vector3 nodePosition = m_nodeToFollow.GetCenter();
            // Turns by the pending angle only, around the reference node's center and the gizmo's
            // up axis.
            m_nodesToRotate[i].transform.RotateAround(nodePosition, m_transform.up, m_newAngle);
        }
    }

    /// <summary>
    /// Apply Rotation and get new base value.
    /// This prevent accumulative rotation that jitters object.
    /// </summary>
    public void Apply()
    {
        // Folds the pending angle into the base, so the next RotateBy is measured from here.
        m_currentAngle += m_newAngle;
        m_newAngle = 0;
    }

    private void AddMeasure()
    {
        // Only one label is kept; Deactivate disposes it and clears the reference.
        if (_label != null)
        {
            return;
        }

        var color = Color.black;
        _label = UIMainController.Instance.MeasureLabelController.Create();
        _label.Color = color;
        _label.DrawInFront = true;
        _label.EnableEdit = true;
        _label.Orientation = Orientation.Plane;
        _label.OnEdit += () =>
        {
            if (_popup.Show)
            {
                _popup.Show = false;
            }

            var data = new DegreePopupData();

            data.Measure = EntireAngle();
            _popup.Init(data, () =>
            {
                OnValidateAngle(data.Measure);

            }, true, "guideline.3d.modifyMeasure");

            _popup.Show = true;
        };
        // Label lies in the disc plane, facing along the rotation axis.
        _label.Normal = m_transform.up;
        _label.PixelSize = 20;
    }

    private void OnValidateAngle(float newMeasure)
    {
        // Measured from the committed angle only. For example, a base of 30 and a typed value of
        // 90 send a 60° RotateCommand for the followed node and the selected nodes.
        var deltaMeasure = newMeasure - m_currentAngle;
        CommandManager.GetInstance().SetCommand<RotateCommand>(deltaMeasure, m_nodeToFollow, m_nodesToRotate );

        if (_popup.Show)
        {
            _popup.Show = false;
        }
    }

    private void OnSelectionChanged(List<Node> nodes)
    {
        // Only Rotate mode re-activates, and only for the selection as it is now.
        if (ManipulationsManager.GetInstance().ManipMode == ManipMode.Rotate)
        {
            Activate();
        }
    }
}
