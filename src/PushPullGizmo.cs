/*
 * Lets the user scale the one selected item by pushing or pulling a face of a box gizmo. The gizmo
 * is parented to the item and sized to its bounds. UpdateGizmo records a base state: center,
 * extents, anchor, the asset's scale and position, and the children's local positions. Each
 * PushPull call works from that base, so repeated drag updates don't add up. It rescales the
 * asset, shifts it so its bottom and horizontal center stay put, and moves the anchor so the
 * opposite face holds still. Apply puts the base state back and hands the final values to a
 * PushPullCommand. Three editable measure labels, refreshed every LateUpdate, show the size on
 * each axis and feed typed values back through PushPull and Apply.
 */
using UnityEngine;
using System.Collections.Generic;
using LORREDOR.Displayer.Layers;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Modifier;

[UnityEngine.AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/PushPullGizmo")]
public class PushPullGizmo : ManipGizmo
{
    //==============================================================

    private Item m_itemWorkingOn;
    /// <summary>
    /// Children's local positions taken at activation, in the same order as Children. It is null
    /// when the item has no children.
    /// </summary>
    private Vector3[] m_pickableNodeChildNodesLocalPos;
    /// <summary>
    /// The gizmo's local scale at activation, which is twice the item's extents, so it holds the
    /// full size on each local axis. PushPull divides by it.
    /// </summary>
    private Vector3 m_gizmoScaleOnActivate = Vector3.zero;
    /// <summary>
    /// Set once in Awake. True only when the user unit is "mm"; any other unit is shown as imperial
    /// feet.
    /// </summary>
    private bool m_metricUnits = true;

    private Vector3 m_itemBaseCenter = Vector3.zero;
    private Vector3 m_itemBaseExtents = Vector3.zero;
    private Vector3 m_itemBaseAnchor = Vector3.zero;
    private Vector3 m_itemAssetBasePosition = Vector3.zero;
    private Vector3 m_itemAssetBaseLocalScale = Vector3.one;
    private Vector3 m_itemAssetBaseLocalPosition = Vector3.zero;

    private static PushPullGizmo m_instance;
    private Camera _view;
    private List<IMeasureLabel> _labels = new List<IMeasureLabel>();
    private HUDMeasurePopup _popup = new HUDMeasurePopup();
    //==============================================================
    public Item AffectedNode
    {
        get { return m_itemWorkingOn; }
        set { m_itemWorkingOn = value; }
    }

    //==============================================================

    public static PushPullGizmo GetInstance()
    {
        return m_instance;
    }

    public override void Awake()
    {
        base.Awake();
        if (m_instance == null)
        {
            m_instance = this;

            // The unit is read only here, so changing the user unit later does not switch the
            // tooltip format.
            m_metricUnits = GuidelineManager.GetInstance().GetUserMeasureUnit() == "mm";
            _view = Camera.main;
        }
        else
        {
            Logger.LogError("Push/Pull gizmo must be a singleton!\n");
        }
    }

    private void LateUpdate()
    {
        UpdateMeasures();
    }

    public void UpdateTooltip(float size)
    {
        string sizeStr = string.Empty;
        if (m_metricUnits)
        {
            sizeStr = MathUtils.FormatLengthMetric(size, LORREDOR.Utils.MathUtils.MetricLengthFormat.Millimeters, true, true);
        }
        else
        {
            sizeStr = MathUtils.FormatLengthImperial(size, true, LORREDOR.Utils.MathUtils.ImperialLengthFormat.Feet);
        }

        UIMainController.Instance.TooltipController.IntermediateTooltip = sizeStr;
    }

    //==============================================================
    //	faceNormal comes from current item space
    public void PushPull(Vector3 faceNormal, float displacement, bool uniformScale)
    {
        faceNormal.Normalize();
        // Face normal in gizmo space. The gizmo has identity local rotation under the item, so
        // these are the item's axes. Used only to pick which extent the tooltip shows.
        var itemScalingAxis = m_transform.InverseTransformDirection(faceNormal);
        var assetScalingAxis = m_itemWorkingOn.Transform.InverseTransformDirection(faceNormal);
        assetScalingAxis.Normalize();
        var newFaceDisplacement = 0.0f;
        Vector3 gizmoNewScale = Vector3.one;

        //  Non Uniform scale : scale gizmo but not its child if any
        if (!uniformScale)
        {
            // Choose axis w.r.t faceNormal's world axis
            if (Mathf.Abs(assetScalingAxis.x) > 0.99f && m_gizmoScaleOnActivate.x > Mathf.Epsilon)
            {
                // Turns the displacement into a scale factor along x. For example, a size of 2 and
                // a displacement of 0.5 give 1.25, and the face moves 0.5. A displacement of -3
                // clamps to 0.001 instead of going negative. If the matched axis has near-zero
                // size, the chain falls through to the next test.
                gizmoNewScale = new Vector3(Mathf.Clamp((displacement + m_gizmoScaleOnActivate.x) / m_gizmoScaleOnActivate.x, 0.001f, float.PositiveInfinity), 1, 1);
                newFaceDisplacement = (gizmoNewScale.x - 1) * m_gizmoScaleOnActivate.x;
            }
            else if (Mathf.Abs(assetScalingAxis.y) > 0.99f && m_gizmoScaleOnActivate.y > Mathf.Epsilon)
            {
                gizmoNewScale = new Vector3(1, Mathf.Clamp((displacement + m_gizmoScaleOnActivate.y) / m_gizmoScaleOnActivate.y, 0.001f, float.PositiveInfinity), 1);
                newFaceDisplacement = (gizmoNewScale.y - 1) * m_gizmoScaleOnActivate.y;
            }
            else if (m_gizmoScaleOnActivate.z > Mathf.Epsilon)
            {
                // Reached whenever neither x nor y matched, even if the normal is not aligned with
                // z. If the z size is near zero, the factor stays one and nothing scales.
                gizmoNewScale = new Vector3(1, 1, Mathf.Clamp((displacement + m_gizmoScaleOnActivate.z) / m_gizmoScaleOnActivate.z, 0.001f, float.PositiveInfinity));
                newFaceDisplacement = (gizmoNewScale.z - 1) * m_gizmoScaleOnActivate.z;
            }
        }
        //  Gizmo will be scaled uniformly
        else
        {
            // In uniform mode the displacement is a relative change: 0.2 scales every axis by 1.2.
            // No face is treated as moving.
            gizmoNewScale = Mathf.Clamp(displacement + 1, 0.001f, float.PositiveInfinity) * Vector3.one;
            newFaceDisplacement = 0.0f;
        }

        //  Compute Asset scale wrt to its orientation
        var temp = new Quaternion(gizmoNewScale.x, gizmoNewScale.y, gizmoNewScale.z, 0);
        var assetOriention = m_itemWorkingOn.AssetTransform.localRotation;
        // Rotates the scale vector, held as a pure quaternion, by the asset's local rotation. For
        // example, a 90° turn about y maps (1.25, 1, 1) to (1, 1, -1.25). The abs below then gives
        // (1, 1, 1.25).
        temp = assetOriention * temp * Quaternion.Inverse(assetOriention);

        //  Scale Gizmo
        var gizmoLocalScale0 = new Vector3(Mathf.Abs(temp.x), Mathf.Abs(temp.y), Mathf.Abs(temp.z));
        var gizmoScale = m_gizmoScaleOnActivate;
        gizmoScale.Scale(gizmoNewScale);
        // The 0.001 floor keeps the gizmo from collapsing or flipping when a face is pulled past
        // the opposite one.
        gizmoScale = Vector3.Max(gizmoScale, 0.001f * Vector3.one);
        m_transform.localScale = gizmoScale;

        // Scale asset itself
        var assetLocalScale = m_itemAssetBaseLocalScale;
        // Scales from the recorded base scale, not the current one, so each call replaces the
        // previous preview.
        assetLocalScale.Scale(gizmoLocalScale0);
        assetLocalScale = Vector3.Max(assetLocalScale, 0.001f * Vector3.one);
        m_itemWorkingOn.AssetLocalScale = assetLocalScale;
        // Puts the item and asset back at their base positions before the offsets below are added.
        // This keeps each call relative to the activation state.
        m_itemWorkingOn.Transform.position = m_itemBaseAnchor;
        m_itemWorkingOn.AssetTransform.position = m_itemAssetBasePosition;

        //  refresh pickable after scaling
        if (m_itemWorkingOn.NodeObjects.Count > 0)
        {
            // Bounds are refreshed before GetCenter and GetExtents are read below, so those reads
            // see the new scale.
            var pickable = m_itemWorkingOn.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
        }
        var objectRight = m_itemWorkingOn.Transform.right;
        var objectUp = m_itemWorkingOn.Transform.up;
        var objectForward = m_itemWorkingOn.Transform.forward;
        var center = m_itemWorkingOn.GetCenter();
        var extents = m_itemWorkingOn.GetExtents();
        // Moves the asset along the item's up axis so the bottom of its bounds (center·up minus
        // extents.y) returns to the base bottom. For example, a base bottom of 0 and a new center
        // of 1 with extent 1.5 give a bottom of -0.5, so the asset moves 0.5 up.
        var manipAssetTraslation = -(Vector3.Dot(center, objectUp) - extents.y - (Vector3.Dot(m_itemBaseCenter, objectUp) - m_itemBaseExtents.y)) * objectUp;
        var newCenterOffsetToBaseCenter = center - m_itemBaseCenter;
        // The negated horizontal part of the center's drift: the offset minus its up component.
        // Adding it brings the center back over the base center.
        var newCenterOffsetToBaseCenterOnUpAxis = -newCenterOffsetToBaseCenter + Vector3.Dot(newCenterOffsetToBaseCenter, objectUp) * objectUp;
        m_itemWorkingOn.AssetTransform.position += manipAssetTraslation + newCenterOffsetToBaseCenterOnUpAxis;

        // Expected center after the shifts above, relative to the base center. This leaves mostly
        // its up part.
        newCenterOffsetToBaseCenter = center + manipAssetTraslation + newCenterOffsetToBaseCenterOnUpAxis - m_itemBaseCenter;
        // Growth of the half extents along right and forward. The anchor shift below is built from
        // these.
        var rSize = extents.x - m_itemBaseExtents.x;
        var fSize = extents.z - m_itemBaseExtents.z;

        if (!uniformScale)
        {
            // Scale both Gizmo and node in the same direction
            var pushPullVector =
                Mathf.Sign(newFaceDisplacement)
                    * faceNormal;

            //	If we are collapsing a face, prevent two anchors from collapsing.
            var newAnchor = (Mathf.Max(0, Vector3.Dot((newCenterOffsetToBaseCenter + rSize * objectRight), -pushPullVector)) +
            Mathf.Max(0, Vector3.Dot((newCenterOffsetToBaseCenter - rSize * objectRight), -pushPullVector)) +
            Mathf.Max(0, Vector3.Dot((newCenterOffsetToBaseCenter + fSize * objectForward), -pushPullVector)) +
            Mathf.Max(0, Vector3.Dot((newCenterOffsetToBaseCenter - fSize * objectForward), -pushPullVector))) * pushPullVector;

            // Only the side whose offset points against the push has a positive dot product. For
            // example, a half width of 1 with the +right face pushed out 0.5 gives extents.x 1.25,
            // so rSize is 0.25 and the item moves 0.25 along right. The left face then stays where
            // it was.
            m_itemWorkingOn.Transform.position += newAnchor;
            // Each child's saved local position has the anchor shift taken off, to offset the
            // item's move. This relies on Children matching the array recorded in UpdateGizmo.
            var childrens = m_itemWorkingOn.Children;
            for (int iChildren = 0; iChildren < childrens.Count; ++iChildren)
            {
                // Relative node child should not be moved
                childrens[iChildren].Transform.localPosition = m_pickableNodeChildNodesLocalPos[iChildren] - newAnchor;
            }

            // The tooltip shows the full size (twice the extent) on the axis the face normal
            // matches, falling back to z. Uniform scaling shows no tooltip.
            if (Mathf.Abs(itemScalingAxis.x) > 0.99f)
            {
                UpdateTooltip(2f * extents.x);
            }
            else if (Mathf.Abs(itemScalingAxis.y) > 0.99f)
            {
                UpdateTooltip(2f * extents.y);
            }
            else
            {
                UpdateTooltip(2f * extents.z);
            }
        }

        //  refresh pickable after finishing modifications
        if (m_itemWorkingOn.NodeObjects.Count > 0)
        {
            var pickable = m_itemWorkingOn.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
        }
       
        //	Report Gizmo at proper b box location
        m_transform.position = m_itemWorkingOn.GetCenter();
        // Gizmo is re-centred on the new bounds before the labels are placed from its transform.
        UpdateMeasures();
    }

    /// <summary>
    /// Commits the preview through the command manager. It reads the previewed anchor, asset scale
    /// and asset local position, puts the item and its children back to the base state, and passes
    /// those values to a PushPullCommand.
    /// </summary>
    public void Apply()
    {
        var tmp = m_itemWorkingOn.Transform.position;
        var scale = m_itemWorkingOn.AssetLocalScale;
        var assetTraslation = m_itemWorkingOn.AssetTransform.localPosition;

        m_itemWorkingOn.Transform.position = m_itemBaseAnchor;
        m_itemWorkingOn.AssetLocalScale = m_itemAssetBaseLocalScale;
        m_itemWorkingOn.AssetTransform.localPosition = m_itemAssetBaseLocalPosition;

        List<Node> childrens = m_itemWorkingOn.Children;
        for (int iChildren = 0; iChildren < childrens.Count; ++iChildren)
        {
            // We keep the same base node position for its child
            childrens[iChildren].Transform.localPosition = m_pickableNodeChildNodesLocalPos[iChildren];
        }
        // The command gets the item's reference, the anchor position, the asset's local
        // translation and the asset scale, in that order.
        CommandManager.GetInstance().SetCommand<PushPullCommand>(new object[] { m_itemWorkingOn.Reference, tmp, assetTraslation, scale });

        UIMainController.Instance.TooltipController.IntermediateTooltip = null;
    }

    //==============================================================
    public override bool Activate()
    {
        //	End current apply process
        if (gameObject.activeSelf && m_itemWorkingOn != null)
        {
            // Ends the previous session, leaving manipulation mode and disposing labels, before a
            // new item is checked.
            Deactivate();
        }

        var slateSelection = ManipulationsManager.GetInstance().SelectedNodes;
        // Only a single selected node can be scaled; an empty or multiple selection leaves the
        // gizmo inactive.
        if (slateSelection.Count != 1)
        {
            return false;
        }
        Node selection = slateSelection[0];
        if (selection is Composite3dItem)
        {
            NotificationFactory.NotificationController.DisplayNotification(
            new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.cannotScaleComposite", 3f), NotificationSkin.Basic, true);
            return false;
        }
        
		// Rejects nodes marked not scalable and nodes with no node objects, since PushPull reads
		// bounds from those objects.
		if (!selection.IsScalable || selection.NodeObjects.Count == 0)
        {
            return false;
        }

        m_itemWorkingOn = slateSelection[0] as Item;
        if (m_itemWorkingOn == null)
        {
            return false;
        }

        // UpdateGizmo must run before AddMeasures, because the labels are placed from the gizmo's
        // transform.
        UpdateGizmo();
        AddMeasures();

        return true;
    }

    public void UpdateGizmo()
    {
        //  Initialize Activate
        gameObject.SetActive(true);
        gameObject.layer = LayerDefines.manipGizmo;

        // Parenting comes first so the local scale, position and rotation set next are taken in
        // the item's space.
        m_transform.parent = m_itemWorkingOn.Transform;
        m_transform.localScale = 2*m_itemWorkingOn.GetExtents();
        // Base state read by every PushPull and Apply until the next activation.
        m_gizmoScaleOnActivate = m_transform.localScale;
        m_itemBaseCenter = m_itemWorkingOn.GetCenter();
        m_transform.position = m_itemBaseCenter;
        m_transform.localRotation = Quaternion.identity;
        m_itemBaseAnchor = m_itemWorkingOn.GetAnchor();
        m_itemBaseExtents = m_itemWorkingOn.GetExtents();
        m_itemAssetBaseLocalScale = m_itemWorkingOn.AssetLocalScale;
        m_itemAssetBaseLocalPosition = m_itemWorkingOn.AssetTransform.localPosition;
        m_itemAssetBasePosition = m_itemWorkingOn.AssetTransform.position;

        // With no children the array is set to null; the child loops in PushPull and Apply then
        // run zero times.
        if (m_itemWorkingOn.ChildCount > 0)
        {
            List<Node> childNodes = m_itemWorkingOn.Children;
            m_pickableNodeChildNodesLocalPos = new Vector3[childNodes.Count];
            for (int i = 0; i < childNodes.Count; ++i)
            {
                var child = childNodes[i];
                m_pickableNodeChildNodesLocalPos[i] = child.Transform.localPosition;
            }
        }
        else
        {
            m_pickableNodeChildNodesLocalPos = null;
        }

        // Now in manipulation
        m_itemWorkingOn.SetManipulationMode(true);
    }

    /// <summary>
    /// Turns off manipulation mode on the item unless it was deleted. It also unparents the gizmo
    /// so it no longer moves with the item.
    /// </summary>
    public void HideGizmo()
    {
        gameObject.SetActive(false);
        gameObject.layer = LayerDefines.invisible;

        // End of Modif
        if (m_itemWorkingOn != null && !m_itemWorkingOn.IsDeleted)
        {
            m_itemWorkingOn.SetManipulationMode(false);
        }

        // Detach child from parent
        m_transform.parent = null;
    }

    public override void Deactivate()
    {
        HideGizmo();
        m_itemWorkingOn = null;
        DisposeMeasures();
    }

    //	Swithc from scale mode to transformation mode, without losing anyfreshly scaled nodes
    public void Reactivate()
    {
        // Activate deactivates first, so the base state is taken again from the item as it stands
        // now.
        Activate();
    }

    private void AddMeasures()
    {
        var color = Color.black;

        // Labels 0, 1 and 2 stand for the local x, y and z sizes; UpdateMeasures and GetSize use
        // the same order.
        for (int i = 0; i < 3; ++i)
        {
            var label = UIMainController.Instance.MeasureLabelController.Create();
            label.Color = color;
            label.DrawInFront = true;
            label.EnableEdit = true;
            label.Orientation = Orientation.Plane;
            label.PixelSize = 20;

            // Copy of the loop variable, so each edit handler keeps its own axis and does not
            // share the final value of i.
            var index = i;
            label.OnEdit += () =>
            {
                if (_popup.Show)
                {
                    _popup.Show = false;
                }

                var data = new MeasurePopupData(GuidelineManager.GetInstance().GetUserMeasureUnit());
                // The popup opens with the gizmo's current size on that axis, and confirming sends
                // the edited value to OnValidateScale.
                data.Measure = GetSize(index);
                _popup.Init(data, () =>
                {
                    OnValidateScale(data.Measure, index);
                }, true, "guideline.3d.modifyMeasure");

                _popup.Show = true;
            };
            _labels.Add(label);
        }
        UpdateMeasures();
    }

    private void OnValidateScale(float newMeasure, int faceIndex)
    {
        // Turns the typed size into a displacement. For example, a current size of 2 and a typed
        // 2.5 push the camera-facing face out by 0.5. Apply then commits it.
        var deltaMeasure = newMeasure - GetSize(faceIndex);
        PushPull(GetFaceNormal(faceIndex), deltaMeasure, false);
        Apply();

        if (_popup.Show)
        {
            _popup.Show = false;
        }
    }

    private void UpdateMeasures()
    {
        // Labels exist only between AddMeasures and DisposeMeasures, so LateUpdate does nothing
        // while the gizmo is off.
        if (_labels == null || _labels.Count < 3)
        {
            return;
        }

        FindNearestToView(Vector3.right, _labels[0]);
        FindNearestToView(Vector3.up, _labels[1]);
        FindNearestToView(Vector3.forward, _labels[2]);
    }

    private void DisposeMeasures()
    {
        foreach (var label in _labels)
        {
            label.Dispose();
        }

        _labels.Clear();
    }

    /// <summary>
    /// Reads the gizmo's local scale, which PushPull keeps as the item's full size relative to the
    /// item. The index follows the label order.
    /// </summary>
    private float GetSize(int index)
    {
        switch (index)
        {
            case 0:
                return transform.localScale.x;
            case 1:
                return transform.localScale.y;
            default:
                return transform.localScale.z;
        }
    }

    /// <summary>
    /// Chooses the side of the axis that faces the camera, so a positive delta grows the item
    /// toward the viewer.
    /// </summary>
    private Vector3 GetFaceNormal(int index)
    {
        var sign = 1f;
        switch (index)
        {
            case 0:
                sign = PointsTowardCamera(transform, transform.right) ? 1 : -1;
                return transform.right * sign;
            case 1:
                sign = PointsTowardCamera(transform, transform.up) ? 1 : -1;
                return transform.up * sign;
            default:
                sign = PointsTowardCamera(transform, transform.forward) ? 1 : -1;
                return transform.forward * sign;
        }
    }

    private bool PointsTowardCamera(Transform origin, Vector3 localVector)
    {
        // True when the camera lies on the positive side of the plane through the origin, normal
        // to the vector.
        var point2Camera = _view.transform.position - origin.position;
        var result = Vector3.Dot(localVector, point2Camera);
        return result > 0;
    }

    /// <summary>
    /// Find best spot for display measure's indicator.
    /// </summary>
    private void FindNearestToView(Vector3 axis, IMeasureLabel label)
    {
        var maxAngle = 0f;
        var localNormal = Vector3.zero;

        //  Iterate over 6 possible spots:
        for (int i = 0; i < 6; ++i)
        {
            // The six candidates are ±0.5 on local x, y and z. Multiplying by selectDimensions
            // zeroes the measured axis, so its two candidates fall below the 0.1 test and are
            // skipped.
            var scale = 0.5f;
            var selectDimensions = Vector3.one - axis;
            var sign = i % 2 == 0 ? 1 : -1;
            var signIsPositive = i < 2 ? 1 : 0;
            int v3 = (i >= 2 && i < 4) ? 1 : 0;
            int v2 = i >= 4 ? 1 : 0;
            var nonZeroIfInside = scale * Vector3.Scale(selectDimensions,
                sign * new Vector3(signIsPositive, v3, v2));

            if (nonZeroIfInside.sqrMagnitude > 0.1f)
            {
                // Cosine between the direction to the camera and the face's outward direction. The
                // face turned most toward the viewer wins. Since maxAngle starts at 0, a face
                // turned away is never picked, and localNormal can stay zero.
                var angle = Vector3.Dot(-(transform.TransformPoint(nonZeroIfInside) - _view.transform.position).normalized,
                    transform.TransformVector(nonZeroIfInside).normalized);
                if (angle > maxAngle)
                {
                    maxAngle = angle;
                    localNormal = nonZeroIfInside;
                }
            }
        }

        label.Normal = transform.TransformVector(localNormal).normalized;
        // The two edges of the chosen face parallel to the axis sit at the face center plus or
        // minus cross(axis, face). For example, axis up and face (0.5, 0, 0) give (0.5, 0, ±0.5).
        var middle = localNormal + Vector3.Cross(axis, localNormal);
        var screenYValue = _view.WorldToScreenPoint(middle).y;
        // Keeps whichever candidate returns the smaller screen y from WorldToScreenPoint.
        if (_view.WorldToScreenPoint(localNormal - Vector3.Cross(axis, localNormal)).y < screenYValue)
        {
            middle = localNormal - Vector3.Cross(axis, localNormal);
        }

        // Spans the edge from -0.5 to +0.5 along the axis in the gizmo's unit cube, so the world
        // distance is the item's size on that axis.
        var start = transform.TransformPoint(middle - (0.5f * axis));
        var end = transform.TransformPoint(middle + (0.5f * axis));
        label.StartPosition = start;
        label.EndPosition = end;
        label.Text = HUDRuler.FormatMeasure((start - end).magnitude);
    }
}
