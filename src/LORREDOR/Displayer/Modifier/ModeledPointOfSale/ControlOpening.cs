/*
 * Keeps a node attached to a wall as an opening by storing its anchor in wall-local coordinates,
 * so it can be rebuilt in world space when the wall moves. Bounds changes on the node are pushed
 * back into the wall's opening and mesh. During a drag the node slides within the wall plane and
 * is clamped inside the wall extents, while four arrows and editable labels show the distances
 * from the opening's edges to the wall's edges. OnDragBegin must run before DragMove, because it
 * creates the arrows and labels that DragMove updates and OnDragEnd destroys. Destroy undoes the
 * callbacks registered in the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.UI.Interface;
using LORREDOR.Collision;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
	public class ControlOpening : ControlShape
	{
		/// <summary>
		/// Shared by every arrow and measure label this class creates.
		/// </summary>
		private static Color m_arrowColor = new Color(0.0f, 0.0f, 1.0f);

		private ControlWall m_controlWall;
		private Node m_attachedNode;
		/// <summary>
		/// Anchor in wall-local space, which RefreshNodePosition turns back into a world anchor
		/// after the wall changes.
		/// </summary>
		private Vector3 m_nodeLocalPositionOnWall;
		private Action<ControlOpening> m_onChangeCallback;

		/// <summary>
		/// Drag offsets are applied to this fixed start point, so DragMove takes the total offset
		/// since the drag began, not a per-frame delta.
		/// </summary>
		private Vector3 m_onDragBeginPosition;
		private List<HUDArrowRenderer> m_arrowRenderers;
		private List<IMeasureLabel> m_fixedTextRenderers;
		
		/// <summary>
		/// Static, so it is resolved by the first instance constructed and then shared by all of
		/// them. "mm" selects metric labels and any other value selects imperial feet.
		/// </summary>
		private static string m_lengthUnit = null;
		
		public ControlWall ControlWall { get { return m_controlWall; } }
		public Node AttachedNode { get { return m_attachedNode; } }

		public ControlOpening(
			ControlWall controlWall, Node attachedNode, 
			Matrix4x4 worldToLocalMatrix, Action<ControlOpening> onChangeCallback)
		{
			m_controlWall = controlWall;
			m_attachedNode = attachedNode;
			// Destroy sets IsDeleted and removes this callback, so a node handed to a new control
			// is revived here.
			m_attachedNode.AddOnUpdateBoundsCallback(OnNodePositionChanged);
			if(m_attachedNode.IsDeleted)
				m_attachedNode.IsDeleted = false;

            if (m_attachedNode is ModularItem)
                (m_attachedNode as ModularItem).AddOnChangeCallback(OnModularItemChange);

            m_onChangeCallback = onChangeCallback;

			// Clamping runs before the local position is stored, so the stored position already
			// lies inside the wall.
			ClampOnWallBounds();
			m_nodeLocalPositionOnWall = m_controlWall.WorldToLocalMatrix.MultiplyPoint(m_attachedNode.GetAnchor());

			m_arrowRenderers = new List<HUDArrowRenderer>(4);
			m_fixedTextRenderers = new List<IMeasureLabel>(4);

			if (m_lengthUnit == null)
			{
				if (GuidelineManager.GetInstance() != null)
					m_lengthUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
				else
					m_lengthUnit = "mm";
			}
		}

		/// <summary>
		/// Bounds-update callback. The wall transform is refreshed first so the local position is
		/// computed with the current matrix before the wall rebuilds its opening and mesh.
		/// </summary>
		public void OnNodePositionChanged()
		{
            if (m_attachedNode == null)
                return;
            

			m_controlWall.UpdateTransform(false);

			m_nodeLocalPositionOnWall = m_controlWall.WorldToLocalMatrix.MultiplyPoint(m_attachedNode.GetAnchor());

			m_controlWall.UpdateOpening(m_attachedNode);
			m_controlWall.UpdateMesh();
		}		
		/// <summary>
		/// Inverse of OnNodePositionChanged: the world anchor comes from the stored local position,
		/// then the node turns so its forward is the wall's local Z axis and its up is the wall's
		/// local Y axis.
		/// </summary>
		public void RefreshNodePosition()
		{
            if (m_attachedNode == null)
                return;

            m_attachedNode.SetAnchor(m_controlWall.LocalToWorldMatrix.MultiplyPoint(m_nodeLocalPositionOnWall));

            Matrix4x4 localToWorld = m_controlWall.LocalToWorldMatrix;
            // Matrix columns 0 to 2 are the wall's local axes in world space; only xyz is used for
            // the direction.
            Vector4 localToWorldZAxis = localToWorld.GetColumn(2);
            Vector3 localToWorldYAxis = localToWorld.GetColumn(1);

			m_attachedNode.Transform.LookAt(m_attachedNode.GetAnchor() + new Vector3(localToWorldZAxis.x, localToWorldZAxis.y, localToWorldZAxis.z),
                new Vector3(localToWorldYAxis.x, localToWorldYAxis.y, localToWorldYAxis.z));
		}
		/// <summary>
		/// The ray is moved into the node's local space, so the hit test is an axis-aligned box of
		/// local center plus or minus extents.
		/// </summary>
		public bool TestRayIntersection(Ray ray)
		{
            if (m_attachedNode == null)
                return false;

            ray.origin = m_attachedNode.Transform.InverseTransformPoint(ray.origin);
            ray.direction = m_attachedNode.Transform.InverseTransformDirection(ray.direction);

            EisemannRay eisemannRay = new EisemannRay(ray);

            Vector3 itemExtents = m_attachedNode.GetExtents();
            Vector3 itemLocalCenter = m_attachedNode.GetLocalCenter();
            return Ray3AABB3Intersection.Test(eisemannRay, itemLocalCenter - itemExtents, itemLocalCenter + itemExtents);
		}

		public override void OnDragBegin()
		{
            if (m_attachedNode == null)
                return;

            m_onDragBeginPosition = m_attachedNode.GetAnchor();

            // Four pairs in a fixed order (left, right, bottom, top) that DragMove indexes as 0 to
            // 3.
            for (int i = 0 ; i < 4 ; ++i)
            {
                HUDArrowRenderer arrowRenderer = HUDArrowRenderer.Create("arrow", ArrowType.Double, 0.02f, 0.1f, 0.2f, m_arrowColor, true);
                arrowRenderer.EnableFixedSize(2.0f, 8, 12);
                // Parented to the wall outline with an identity local transform; DragMove supplies
                // world-space points.
                arrowRenderer.Transform.parent = m_controlWall.ControlOutline.Transform;
                arrowRenderer.Transform.localPosition = Vector3.zero;
                arrowRenderer.Transform.localRotation = Quaternion.identity;
                arrowRenderer.Material.shader = GraphicsManager.GetInstance().m_selfIllumOverlayShader;
                arrowRenderer.IsEnabled = true;
                m_arrowRenderers.Add(arrowRenderer);

                IMeasureLabel measLabel = UIMainController.Instance.MeasureLabelController.Create();
                measLabel.Color = m_arrowColor;
                measLabel.DrawInFront = true;
                measLabel.EnableEdit = true;
                m_fixedTextRenderers.Add(measLabel);
            }
		}
		public override void OnDragEnd()
		{
            if (m_attachedNode == null)
                return;

            // The node's anchor is set back to where the drag began.
            m_attachedNode.SetAnchor(m_onDragBeginPosition);

			if (m_arrowRenderers.Count > 0)
			{
				for (int i = 0 ; i < m_arrowRenderers.Count ; ++i)
					GameObject.Destroy(m_arrowRenderers[i].gameObject);

				m_arrowRenderers.Clear();
			}

            if (m_fixedTextRenderers.Count > 0)
            {
                for (int i = 0; i < m_fixedTextRenderers.Count; ++i)
                    m_fixedTextRenderers[i].Dispose();

                m_fixedTextRenderers.Clear();
            }
        }
		/// <summary>
		/// The node is moved and clamped even when the arrows or labels are missing; only the
		/// measurement drawing is skipped.
		/// </summary>
		public override void DragMove(Vector3 offset)
		{
            if (m_attachedNode == null)
                return;

            Vector3 destination = m_onDragBeginPosition + offset;
			// Projects onto the wall plane. A destination 0.3 units in front of the plane moves
			// back 0.3 units along the normal.
			destination -= m_controlWall.Plane.DistanceTo(destination) * m_controlWall.Plane.normal;
			m_attachedNode.SetAnchor(destination);
			ClampOnWallBounds();

            if (m_arrowRenderers == null || m_arrowRenderers.Count != 4)
            {
                Logger.LogError("Arrow renderers are not correctly set up\n", null);
                return;
            }

            if (m_fixedTextRenderers == null || m_fixedTextRenderers.Count != 4)
            {
                Logger.LogError("Text renderers are not correctly set up\n", null);
                return;
            }

            // The opening's world center is flattened onto the wall plane so the arrows lie on the
            // wall surface.
            Vector3 offEx = m_attachedNode.GetExtents();
            Vector3 offCenter = m_attachedNode.GetCenter();
            
            MathUtils.Plane3 plane = m_controlWall.Plane;
            offCenter -= plane.DistanceTo(offCenter) * plane.normal;

            Vector3 offAxisX = m_attachedNode.Transform.right;
            Vector3 offAxisY = m_attachedNode.Transform.up;

            // A Vector3 becomes a Vector4 with w = 0, so translation drops out; these are the
            // wall's axes in world space and keep any scale the matrix has.
            Vector3 zoAxisX = m_controlWall.LocalToWorldMatrix * Vector3.right;
            Vector3 zoAxisY = m_controlWall.LocalToWorldMatrix * Vector3.up;

            // World points on the wall's left, right, bottom and top edges, through the wall
            // center.
            Vector3 zoMinX = m_controlWall.Center - m_controlWall.Extents.x * zoAxisX;
            Vector3 zoMaxX = m_controlWall.Center + m_controlWall.Extents.x * zoAxisX;
            Vector3 zoMinY = m_controlWall.Center - m_controlWall.Extents.y * zoAxisY;
            Vector3 zoMaxY = m_controlWall.Center + m_controlWall.Extents.y * zoAxisY;
            
            // Midpoints of the opening's left, right, bottom and top edges.
            Vector3 zoMin  = offCenter - offEx.x * offAxisX;
            Vector3 zoMax  = offCenter + offEx.x * offAxisX;
            Vector3 zoDown = offCenter - offEx.y * offAxisY;
            Vector3 zoUp   = offCenter + offEx.y * offAxisY;

            // Project zo perpendiculars to offAxis X and Y
            zoMinX = offCenter + Vector3.Dot(zoMinX - offCenter, offAxisX) * offAxisX;
            // After projection each wall edge point lies on the opening's own axis line, so each
            // arrow runs parallel to that axis.
            zoMaxX = offCenter + Vector3.Dot(zoMaxX - offCenter, offAxisX) * offAxisX;
            zoMinY = offCenter + Vector3.Dot(zoMinY - offCenter, offAxisY) * offAxisY;
            zoMaxY = offCenter + Vector3.Dot(zoMaxY - offCenter, offAxisY) * offAxisY;

            // Arrow i runs from the opening edge to the matching projected wall edge.
            Vector3[] points = new Vector3[2];
            points[0] = zoMin;  points[1] = zoMinX;
            m_arrowRenderers[0].UpdateMesh(points, UnityEngine.Space.World, 1.0f, Vector3.zero);
            points = new Vector3[2];
            points[0] = zoMax;  points[1] = zoMaxX;
            m_arrowRenderers[1].UpdateMesh(points, UnityEngine.Space.World, 1.0f, Vector3.zero);
            points = new Vector3[2];
            points[0] = zoDown; points[1] = zoMinY;
            m_arrowRenderers[2].UpdateMesh(points, UnityEngine.Space.World, 1.0f, Vector3.zero);
            points = new Vector3[2];
            points[0] = zoUp;   points[1] = zoMaxY;
            m_arrowRenderers[3].UpdateMesh(points, UnityEngine.Space.World, 1.0f, Vector3.zero);

            // Each label spans the same segment as its arrow, from wall edge to opening edge.
            m_fixedTextRenderers[0].StartPosition = zoMinX;
            m_fixedTextRenderers[0].EndPosition = zoMin;
            m_fixedTextRenderers[1].StartPosition = zoMaxX;
            m_fixedTextRenderers[1].EndPosition = zoMax;
            m_fixedTextRenderers[2].StartPosition = zoMinY;
            m_fixedTextRenderers[2].EndPosition = zoDown;
            m_fixedTextRenderers[3].StartPosition = zoMaxY;
            m_fixedTextRenderers[3].EndPosition = zoUp;
            // Label text is the segment length. A gap of 0.25 is formatted in millimetres, or in
            // feet for any other unit.
            if (m_lengthUnit == "mm")
            {
                m_fixedTextRenderers[0].Text = MathUtils.FormatLengthMetric((zoMinX - zoMin).magnitude, MathUtils.MetricLengthFormat.Millimeters, true, true);
                m_fixedTextRenderers[1].Text = MathUtils.FormatLengthMetric((zoMaxX - zoMax).magnitude, MathUtils.MetricLengthFormat.Millimeters, true, true);
                m_fixedTextRenderers[2].Text = MathUtils.FormatLengthMetric((zoMinY - zoDown).magnitude, MathUtils.MetricLengthFormat.Millimeters, true, true);
                m_fixedTextRenderers[3].Text = MathUtils.FormatLengthMetric((zoMaxY - zoUp).magnitude, MathUtils.MetricLengthFormat.Millimeters, true, true);
            }
            else
            {
                m_fixedTextRenderers[0].Text = MathUtils.FormatLengthImperial((zoMinX - zoMin).magnitude, false, MathUtils.ImperialLengthFormat.Feet);
                m_fixedTextRenderers[1].Text = MathUtils.FormatLengthImperial((zoMaxX - zoMax).magnitude, false, MathUtils.ImperialLengthFormat.Feet);
                m_fixedTextRenderers[2].Text = MathUtils.FormatLengthImperial((zoMinY - zoDown).magnitude, false, MathUtils.ImperialLengthFormat.Feet);
                m_fixedTextRenderers[3].Text = MathUtils.FormatLengthImperial((zoMaxY - zoUp).magnitude, false, MathUtils.ImperialLengthFormat.Feet);
            }
		}

		/// <summary>
		/// Works in wall-local space: dRight is how far the opening's max corner passes the wall's
		/// max corner, and dLeft the same for the min side. For wall extent x 1, opening extent x
		/// 0.2 and center x 0.9: dRight = 0.1, dLeft = -1.7, clampDist.x = 0 - 0.101 = -0.101, so
		/// the center moves to 0.799. If the opening is wider than the wall, both sides are
		/// positive and the net shift of -2 times center puts it at the wall center.
		/// </summary>
		public void ClampOnWallBounds()
		{
            Vector3 zoEx = m_controlWall.Extents;
            Vector3 offEx = m_attachedNode.GetExtents();
            Vector3 offCenter = m_controlWall.WorldToLocalMatrix.MultiplyPoint(m_attachedNode.GetCenter());

            Vector3 dRight = offCenter + offEx - zoEx;
            Vector3 dLeft = -offCenter + offEx - zoEx;
            
            // The epsilon leaves the opening 0.001 inside each edge instead of touching it.
            Vector3 epsilon  = new Vector3(0.001f, 0.001f, 0.001f);
            Vector3 clampDist = Vector3.Max(dLeft + epsilon, Vector3.zero) - Vector3.Max(dRight + epsilon, Vector3.zero);
            // Local Z is the wall's depth, so the node is never pushed off the wall plane.
            clampDist.z = 0.0f;

            m_attachedNode.SetAnchor(m_attachedNode.GetAnchor() + m_controlWall.LocalToWorldMatrix.MultiplyVector(clampDist));
		}

        /// <summary>
        /// Forwards any change on a modular item to the owner's callback.
        /// </summary>
        private void OnModularItemChange(Node node)
        {
            m_onChangeCallback(this);
        }

        protected override void OnSelect()
        {
        }

		/// <summary>
		/// Marks the node deleted and removes both callbacks added in the constructor; a null node
		/// is skipped.
		/// </summary>
		public override void Destroy()
		{
            if (m_attachedNode != null)
            {
                m_attachedNode.IsDeleted = true;
                m_attachedNode.RemoveOnUpdateBoundsCallback(OnNodePositionChanged);
                if (m_attachedNode is ModularItem)
                    (m_attachedNode as ModularItem).RemoveOnChangeCallback(OnModularItemChange);
            }
		}
	}
}
