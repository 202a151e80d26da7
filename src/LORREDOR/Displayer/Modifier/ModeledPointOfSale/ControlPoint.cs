/*
 * Acts as a draggable handle for one point of a control outline, drawn by a HUD sphere added to
 * the point's own GameObject. Position is read from the transform but written through the
 * manipulator controller's ControlledTransformPosition. Picking compares the ray's distance from
 * the point against the radius. A drag records the start position and turns off measure editing,
 * moves the point to the start plus the offset, and on end turns measure editing back on and sets
 * the point to the recorded start.
 */
using System;
using LORREDOR.Collision;
using LORREDOR.Manipulation;
using LORREDOR.Utils;
using UIControlAttributes;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ControlPoint : ControlShape
    {
        private ControlOutlineManipulatorController m_manipulatorController;
        public ControlOutlineManipulatorController ManipulatorController { get { return m_manipulatorController; } }

        private Transform m_transform;
        public Transform Transform { get { return m_transform; } }

        private float m_radius;
        /// <summary>
        /// Setting Radius updates the renderer too, so the picking radius and the drawn sphere stay
        /// in step.
        /// </summary>
        public float Radius { get { return m_radius; } set { m_radius = value; m_sphereRenderer.Radius = value; } }

        public Color Color { get { return m_sphereRenderer.Color; } set { m_sphereRenderer.Color = value; } }

        public bool IsVisible { get { return m_sphereRenderer.IsEnabled; } set { m_sphereRenderer.IsEnabled = value; } }

        public Vector3 WorldPosition { get { return m_transform.position; } set { m_manipulatorController.ControlledTransformPosition = value; } }

        private HUDSphereRenderer m_sphereRenderer;
        public HUDSphereRenderer SphereRenderer { get { return m_sphereRenderer; } }

        private Vector3 m_onDragBeginPosition;

        public ControlPoint(ControlOutlineManipulatorController manipulatorController, Transform transform, float radius, Color color)
        {
            m_manipulatorController = manipulatorController;
            m_transform = transform;
            m_radius = radius;

            // The renderer is created last because it reads m_transform and m_radius.
            InitializeRenderer(color);
        }

        private void InitializeRenderer(Color color)
        {
            // Add HUDSpehreRenderer script
            m_sphereRenderer = m_transform.gameObject.AddComponent<HUDSphereRenderer>();
            m_sphereRenderer.Material.shader = GraphicsManager.GetInstance().m_selfIllumOverlayShader;
            // Raising the render queue by 100 draws the sphere after objects in the material's
            // original queue.
            m_sphereRenderer.Material.renderQueue = m_sphereRenderer.Material.renderQueue + 100;
            m_sphereRenderer.Color = color;
            m_sphereRenderer.Radius = m_radius;
        }

        public bool TestRayIntersection(Ray ray)
        {
            // Squared distances avoid a square root: with radius 0.5, a ray hits when its squared
            // distance to the centre is at most 0.25.
            float distanceSquare = MathUtils.GetRay3Point3SqrDistance(ray, m_transform.position);
            if (distanceSquare <= m_radius * m_radius)
            {
                return true;
            }
            return false;
        }

        public void Draw()
        {
            // The debug sphere shows yellow when selected and red otherwise, independent of the
            // HUD sphere's Color.
            Color color = m_isSelected ? Color.yellow : Color.red;
            DrawUtils.DrawSphere(m_transform.position, m_radius, color, false, false);
        }

        public override void DragMove(Vector3 offset)
        {
            // The offset is measured from the drag start, not added to the current position: a
            // start of (2, 0, 0) and offset (0, 0, 1) give (2, 0, 1).
            WorldPosition = m_onDragBeginPosition + offset;
        }

        public override void OnDragBegin()
        {
            BaseManipulator.EnableMeasureEditing = false;
            m_onDragBeginPosition = WorldPosition;
        }

        public override void OnDragEnd()
        {
            BaseManipulator.EnableMeasureEditing = true;
            // The point is set back to the position recorded in OnDragBegin.
            WorldPosition = m_onDragBeginPosition;
        }

        /// <summary>
        /// Selection needs no extra work here; IsSelected only changes the color used by Draw.
        /// </summary>
        protected override void OnSelect() { }

        public override void Destroy()
        {
            // Destroying the point's GameObject also removes the sphere renderer added to it at
            // construction.
            UnityEngine.Object.Destroy(m_transform.gameObject);
        }
    }
}
