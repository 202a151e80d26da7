/*
 * An editable edge between two control points of an outline. It keeps a capsule around the segment
 * for ray picking, a measure label that shows the segment length, and a popup where the user can
 * type a new length. Setting Start or End, or calling UpdateTransform, rebuilds the capsule
 * segment from the points' current positions and refreshes the label's position and text. When the
 * popup reports a new length, OnPopupMeasureChanged turns it into translate commands on the
 * outline's manipulator. Dragging the edge passes the offset and the begin/end notifications on to
 * both points, and turns measure editing off for the length of the drag.
 */
using System;

using UnityEngine;

using LORREDOR.Displayer.Commands;
using LORREDOR.Utils;
using LORREDOR.Manipulation;
using LORREDOR.UI.Interface;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale {
public class ControlEdge : ControlShape {

	[UIControlAttributes.GUIIgnore]
	public ControlOutline ControlOutline {
		get { return m_controlOutline; }
	}

	[UIControlAttributes.GUIIgnore]
	public ControlPoint Start {
		get { return m_start; }
		set {
			m_start = value;
			UpdateTransform();
		}
	}

	[UIControlAttributes.GUIIgnore]
	public ControlPoint End {
		get { return m_end; }
		set {
			m_end = value;
			UpdateTransform();
		}
	}

	[UIControlAttributes.GUIIgnore]
	public Vector3 Direction { get { return m_segmentCapsule.segment.direction; } }
	[UIControlAttributes.GUIIgnore]
	public float Extent { get { return m_segmentCapsule.segment.extent; } }

	[UIControlAttributes.GUIIgnore]
	public float Radius {
		get { return m_segmentCapsule.radius; }
		set { m_segmentCapsule.radius = value; }
	}
	/// <summary>
	/// The GUI setter goes through the outline's PropertyController instead of writing
	/// IsWallVisible, while the getter reads the wall state directly.
	/// </summary>
	[UIControlAttributes.CheckBox("guideline.3d.modeledPos.showWall")]
	public bool GUIIsWallVisible {
		get { return IsWallVisible; }
		set { m_controlOutline.PropertyController.ToggleWallVisibility(this, value); }
	}

	[UIControlAttributes.GUIIgnore]
	public bool IsWallVisible {
		get { return m_controlOutline.GetEdgeWall(this).IsVisible; }
		set {
			// The outline mesh is rebuilt after the flag changes so that the wall's new visibility
			// takes effect.
			m_controlOutline.GetEdgeWall(this).IsVisible = value;
			m_controlOutline.UpdateMesh();
		}
	}
	
	[UIControlAttributes.GUIIgnore]
	public bool IsMouseOverMeasureText {
		get {
			return _label != null && _label.Hover;
		}
	}
	
	[UIControlAttributes.GUIIgnore]
	public bool ShowMeasurePopup {
		get { return m_hudMeasurePopup.Show; }
		set { m_hudMeasurePopup.Show = value; }
	}


	public ControlEdge(ControlOutline controlOutline, ControlPoint start, ControlPoint end, bool showMeasure) {
		m_controlOutline = controlOutline;
		m_start = start;
		m_end = end;
		// The capsule radius is the mean of the two point radii; for example, radii 2 and 4 give a
		// picking radius of 3.
		m_segmentCapsule = new MathUtils.Capsule3(new MathUtils.Segment3(start.WorldPosition, end.WorldPosition), 0.5f * (start.Radius + end.Radius));
		m_measureSpriteTextTransform = new GameObject("edgeMeasure").transform;
		m_measureSpriteTextTransform.parent = controlOutline.Transform;
		// m_measureUnit is static, so the first edge that is built resolves the unit and every
		// later edge shares it. The fallback is "mm" when no GuidelineManager exists yet.
		if (m_measureUnit == null) {
			if (GuidelineManager.GetInstance() != null) {
				m_measureUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
			}
			else {
				m_measureUnit = "mm";
			}
		}
		m_measurePopupData = new MeasurePopupData(m_measureUnit);
		m_hudMeasurePopup = new HUDMeasurePopup();
		// Sometime the InputController is not created yet and the init fails to set itself as value changed event handler
		if (GuidelineManager.GetInstance() != null && InputController.Main != null) {
			m_hudMeasurePopup.Init(m_measurePopupData, new Action(OnPopupMeasureChanged), true, "guideline.3d.modifyMeasure");
		}
		
		// The camera and its transform are also static and are cached on first construction, which
		// requires CameraController.Main to exist at that point.
		if (m_camera == null) {
			m_camera = CameraController.Main.Camera;
			m_cameraTransform = m_camera.transform;
		}
		if (showMeasure) {
			CreateLabel();
		}
	}

	public void UpdateTransform() {
		// The capsule segment changes only here, so after either point moves this must be called
		// for picking and the label to follow.
		m_segmentCapsule.segment.Set(m_start.WorldPosition, m_end.WorldPosition);
		UpdateMeasure();
	}

	private void UpdateMeasure() {
		// The label anchor sits at the segment midpoint. For example, start (0,0,0) and end
		// (2,0,0) put it at (1,0,0) with a measure of 2.
		m_measureSpriteTextTransform.position = 0.5f * (m_start.WorldPosition + m_end.WorldPosition);
		float d = (m_end.WorldPosition - m_start.WorldPosition).magnitude;
		m_measurePopupData.Measure = d;
		string distanceString;
		// A unit of exactly "mm" gives metric millimetres; any other unit is formatted as imperial
		// feet.
		if (m_measureUnit == "mm") {
			distanceString = MathUtils.FormatLengthMetric(d, MathUtils.MetricLengthFormat.Millimeters, true, true);
		}
		else {
			distanceString = MathUtils.FormatLengthImperial(d, false, MathUtils.ImperialLengthFormat.Feet);
		}
		if (_label != null) {
			_label.StartPosition = m_start.WorldPosition;
			_label.EndPosition = m_end.WorldPosition;
			_label.Normal = m_controlOutline.Transform.up;
			_label.Text = distanceString;
		}
	}

	private void CreateLabel() {
		// The label is created only once and filled right away. The color, flags and edit handler
		// below are applied on every call.
		if (_label == null) {
			_label = UIMainController.Instance.MeasureLabelController.Create();
			UpdateMeasure();
		}
		_label.Color = m_measureTextColor;
		_label.DrawInFront = true;
		_label.EnableEdit = true;
		// Editing the label refreshes the popup data first, so the popup opens with the current
		// length.
		_label.OnEdit += () => {
			UpdateMeasure();
			m_hudMeasurePopup.Show = true;
		};
	}

	public bool GetRayIntersection(Ray ray, ref Vector3 inter) {
		float u, v;
		// The ray hits when its squared distance to the segment is within the squared capsule
		// radius. The second out value is then used as an offset from the segment center along its
		// direction to give the hit point.
		if (MathUtils.GetRay3Segment3SqrDistance(ray, m_segmentCapsule.segment, out v, out u) <= m_segmentCapsule.radius * m_segmentCapsule.radius) {
			inter = m_segmentCapsule.segment.center + u * m_segmentCapsule.segment.direction;
			return true;
		}
		return false;
	}

	#region Drawer
	public void Draw() {
		// The edge is yellow when selected and cyan otherwise.
		Draw(m_isSelected ? Color.yellow : Color.cyan);
	}

	public void Draw(Color color) {
		DrawUtils.DrawLine(m_start.WorldPosition, m_end.WorldPosition, color, false);
	}
	#endregion

	#region DragHandle
	public override void DragMove(Vector3 offset) {
		m_start.DragMove(offset);
		m_end.DragMove(offset);
	}

	public override void OnDragBegin() {
		// Measure editing is disabled here and re-enabled only in OnDragEnd, so the two calls must
		// come in pairs.
		BaseManipulator.EnableMeasureEditing = false;
		m_start.OnDragBegin();
		m_end.OnDragBegin();
	}

	public override void OnDragEnd() {
		BaseManipulator.EnableMeasureEditing = true;
		m_start.OnDragEnd();
		m_end.OnDragEnd();
	}

	protected override void OnSelect() {
	}
	#endregion

	/// <summary>
	/// Destroy releases the label, if there is one, and the GameObject created in the constructor
	/// for the measure transform.
	/// </summary>
	public override void Destroy() {
		if (_label != null) {
			_label.Dispose();
		}
		UnityEngine.Object.Destroy(m_measureSpriteTextTransform.gameObject);
	}

	private void OnPopupMeasureChanged() {
		float newLength = m_measurePopupData.Measure;
		Logger.Log("Set measure : " + newLength + "\n");
		if (m_controlOutline.IsClosed) {
			// in closed mode we must translate also previous (and following point for closed mode) to produce correct measure
			float halfLength = 0.5f * newLength;
			Vector3 unitaryMeasure = m_segmentCapsule.segment.direction;
			// A zero-length segment has no usable direction, so the outline's right axis is used
			// instead.
			if (unitaryMeasure.sqrMagnitude < Mathf.Epsilon) {
				unitaryMeasure = m_controlOutline.Transform.right;
			}
			int startIndex = m_controlOutline.Manipulator.GetControllerIndex(Start.ManipulatorController);
			int endIndex = m_controlOutline.Manipulator.GetControllerIndex(End.ManipulatorController);
			Vector3 start = m_segmentCapsule.segment.center - halfLength * unitaryMeasure;
			Vector3 end = m_segmentCapsule.segment.center + halfLength * unitaryMeasure;
			// The endpoint and neighbour moves are issued between BeginMacroCommand and
			// EndMacroCommand, so they form a single macro command.
			CommandManager.GetInstance().BeginMacroCommand();
			CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(m_controlOutline.Manipulator, startIndex, start);
			CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(m_controlOutline.Manipulator, endIndex, end);
			int previousIndex = startIndex - 1;
			// If the start is the first point, the previous point wraps around to the last index
			// of the closed outline.
			if (previousIndex < 0) {
				previousIndex = m_controlOutline.ControlPoints.Count - 1;
			}
			// The neighbour before the start is moved by the same offset as the start itself.
			Vector3 previousDelta = start - Start.WorldPosition;
			CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(m_controlOutline.Manipulator, previousIndex, m_controlOutline.ControlPoints[previousIndex].WorldPosition + previousDelta);
			int followingIndex = endIndex + 1;
			// If the end is the last point, the following point wraps around to index 0.
			if (followingIndex >= m_controlOutline.ControlPoints.Count) {
				followingIndex = 0;
			}
			Vector3 followingDelta = end - End.WorldPosition;
			CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(m_controlOutline.Manipulator, followingIndex, m_controlOutline.ControlPoints[followingIndex].WorldPosition + followingDelta);
			CommandManager.GetInstance().EndMacroCommand();
		}
		else {
			Vector3 unitaryMeasure = m_segmentCapsule.segment.direction;
			if (unitaryMeasure.sqrMagnitude < Mathf.Epsilon) {
				unitaryMeasure = m_controlOutline.Transform.right;
			}
			// On an open outline the start stays fixed and only the end moves. For example, start
			// (1,0,0), direction +x and a length of 3 put the end at (4,0,0).
			Vector3 end = Start.WorldPosition + newLength * unitaryMeasure;
			int endIndex = m_controlOutline.Manipulator.GetControllerIndex(End.ManipulatorController);
			CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(m_controlOutline.Manipulator, endIndex, end);
		}
		// The popup is closed once the new length has been applied.
		m_hudMeasurePopup.Show = false;
	}

	/// <summary>
	/// Hiding the text disposes the label and drops it; showing it again creates a new label.
	/// </summary>
	public void ToggleMeasure(bool showText, bool enabledEditPopup = false) {
		if (_label != null) {
			if (!showText) {
				_label.Dispose();
				_label = null;
			}
		}
		else if (showText) {
			CreateLabel();
		}
	}

	private IMeasureLabel _label;

	/// <summary>
	/// The color and unit are static and shared by every edge.
	/// </summary>
	private static Color m_measureTextColor = new Color(0, 0.5f, 1);
	private static string m_measureUnit = null;
	protected static Camera m_camera;
	protected static Transform m_cameraTransform;
	private ControlOutline m_controlOutline;
	private ControlPoint m_start;
	private ControlPoint m_end;
	private MathUtils.Capsule3 m_segmentCapsule;
	private Transform m_measureSpriteTextTransform;
	private HUDMeasurePopup m_hudMeasurePopup;
	private MeasurePopupData m_measurePopupData;
}

}
