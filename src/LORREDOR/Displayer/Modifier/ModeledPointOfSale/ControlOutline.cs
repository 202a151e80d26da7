/*
 * Maintains a wall outline standing on a horizontal plane: an ordered list of control points, one
 * edge and one wall between each consecutive pair, plus a closing edge and wall from the last
 * point back to the first once the outline is closed. Edge i and wall i always start at point i,
 * so the three lists stay index-aligned through every add, insert, remove and reverse. Each
 * structural change ends with UpdateTransform followed by UpdateMesh, which first checks for
 * self-intersection and clockwise order and then rebuilds the wall, floor and ceiling mesh, the
 * flat line surface and the outline polyline. The outline subscribes to each point's manipulator
 * controller, rebuilds itself in OnChange and then forwards the event to an outer listener.
 * GUI-prefixed properties hand changes to the property controller, while their plain counterparts
 * write straight into the manipulator and the materials.
 */
using LORREDOR.Collision;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Commands.ModeledPointOfSale;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Utils;
using LORREDOR.Utils.Meshes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using static LORREDOR.Utils.MathUtils;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ControlOutline : ControlShape, IManipulatorControllerListener
    {
        #region HitInfo Structure

        /// <summary>
        /// Result of GetRayOutlineIntersection. The caller owns the instance and reuses it, because
        /// every test resets it first.
        /// </summary>
        public class HitInfo
        {
            /// <summary>
            /// None means nothing was hit. After a hit it tells which of the typed accessors below
            /// returns a non-null shape.
            /// </summary>
            public OutlineIntersectionType intersectionType;
            public ControlShape interControlShape;
            /// <summary>
            /// World position of the hit. For a point hit this is the point's own position rather
            /// than the place where the ray passed.
            /// </summary>
            public Vector3 inter;

            #region Constructor

            public HitInfo() { Reset(); }

            #endregion Constructor

            public void Reset() { intersectionType = OutlineIntersectionType.None; interControlShape = null; inter = Vector3.zero; }

            #region Properties

            /// <summary>
            /// These accessors use "as" casts, so each one returns null unless the stored shape is
            /// of that exact kind.
            /// </summary>
            public ControlPoint InterControlPoint { get { return interControlShape as ControlPoint; } }
            public ControlEdge InterControlEdge { get { return interControlShape as ControlEdge; } }
            public ControlOpening InterControlOpening { get { return interControlShape as ControlOpening; } }

            #endregion Properties
        }

        #endregion HitInfo Structure

        #region Members

        /////////////////////////////////////////////////
        // Internal Members
        /////////////////////////////////////////////////

        // Manipulator & listener
        ControlOutlineManipulator m_manipulator;
        /// <summary>
        /// Outer listener that OnChange notifies after this outline has refreshed itself. It may be
        /// null, in which case nothing is forwarded.
        /// </summary>
        IManipulatorControllerListener m_manipulatorControllerListener;
        /// <summary>
        /// Every GUI-prefixed setter passes its change to this controller instead of applying it
        /// directly.
        /// </summary>
        ModeledPosPropertyController m_propertyController;

        Transform m_transform;
        MeshFilter m_meshFilter;
        MeshRenderer m_meshRenderer;
        Pickable m_pickable;
        /// <summary>
        /// Receives m_mesh again after every outline mesh rebuild, so picking and snapping use the
        /// current geometry.
        /// </summary>
        CustomMeshCollider m_meshCollider;

        // Lines Rendering
        HUDLineRenderer m_lineRenderer;

        // Meshes
        Mesh m_mesh;
        /// <summary>
        /// The constructor reads these four from shared material slots 0 to 3, which match the
        /// submeshes: 0 is walls without openings, 1 is walls with openings, 2 is the lower
        /// horizontal face and 3 is the upper one.
        /// </summary>
        Material m_singleSidedWallMaterial;
        Material m_doubleSidedWallMaterial;
        Material m_floorMaterial;
        Material m_ceilingMaterial;
        /// <summary>
        /// True while slots 0 and 1 of the renderer hold the temporary transparent materials
        /// created by Fade. The fields above keep the originals in the meantime.
        /// </summary>
        bool m_isFaded;

        // Line meshing
        MeshRenderer m_lineSurfaceRenderer;
        /// <summary>
        /// Flat triangulated fill at the points' level, drawn with the floor material. It is shown
        /// only while lines are visible and the main mesh is hidden.
        /// </summary>
        Mesh m_lineSurfaceMesh;

        // Generation data
        TriangulatorEC m_triangulator;

        // Outline shape & openings
        List<ControlPoint> m_controlPoints;
        /// <summary>
        /// Index-aligned with m_controlPoints: an open outline holds Count-1 edges and walls, and a
        /// closed one holds Count, with the closing element last.
        /// </summary>
        List<ControlEdge> m_controlEdges;
        List<ControlWall> m_controlWalls;

        // Plane of each at creation
        Plane3 m_plane;

        // Local AABB
        AABB m_aabb;

        // Closed state
        bool m_isClosed;

        /// <summary>
        /// Starts at -1 so the first closed rebuild in UpdateOutlineMesh allocates fresh arrays.
        /// That rebuild stores the wall vertex count here.
        /// </summary>
        int m_wallVertexCountOnLastMeshUpdate;

        bool m_showLines;
        bool m_showPoints;
        bool m_showEdgeMeasures;

        /// <summary>
        /// Set only around UpdateOutlineMesh and UpdateLineMesh, so a nested UpdateMesh during
        /// generation returns at once. CheckShapeValidity runs before the flag is set, so a
        /// re-close triggered there performs its own full update.
        /// </summary>
        bool m_isUpdatingMesh;

        /// <summary>
        /// Written by CheckShapeValidity. When true, UpdateOutlineMesh skips triangulation, so no
        /// floor, ceiling or line surface is built.
        /// </summary>
        bool m_shapeSelfIntersects;

        /// <summary>
        /// Shared by all outlines and filled in by the first constructor. A unit of "mm" selects
        /// metric formatting and parsing, and any other value selects imperial.
        /// </summary>
        static Transform m_cameraTransform;
        static string m_measureUnit;

        const float LEFT_MARGIN = 0f;
        const float RIGHT_MARGIN = 10f;
        const float LABEL_PERCENTAGE_SIZE = 0.75f;

        #endregion Members

        #region Properties

        /////////////////////////////////////////////////
        // Internal Properties
        /////////////////////////////////////////////////

        public bool IsClosed
        {
            // The setter does nothing when closing an outline that is already closed or has fewer
            // than three points, and nothing when opening one that is already open.
            get { return m_isClosed; }
            set
            {
                if (value)
                {
                    // Closing requires at least three points, because two points would give a
                    // closing edge that lies on top of the only existing edge.
                    if (!m_isClosed && m_controlPoints.Count > 2)
                    {
                        Logger.Log("Close outline : " + m_transform.name + "\n");

                        // Check points orientation
                        if (ArePointsClockwise())
                        {
                            // The points are made counter-clockwise first, for example C,B,A from
                            // A,B,C. SetPoints rebuilds the open chain in the new order and the
                            // manipulator's controllers are reversed to stay aligned with it.
                            m_controlPoints.Reverse();
                            SetPoints(m_controlPoints);
                            m_manipulator.Controllers.Reverse();
                        }

                        // Add last edge
                        ControlEdge lastEdge = new ControlEdge(this, LastControlPoint, FirstControlPoint, m_showEdgeMeasures);
                        m_controlEdges.Add(lastEdge);

                        // Add last wall
                        ControlWall lastWall = new ControlWall(this, lastEdge);
                        m_controlWalls.Add(lastWall);
                        // The last point's controller owns the closing wall, just as every other
                        // point's controller owns the wall that starts at it.
                        m_controlPoints[m_controlPoints.Count - 1].ManipulatorController.ControlWall = lastWall;

                        m_isClosed = true;

                        // Transform and mesh are refreshed only after m_isClosed is set, so
                        // UpdateOutlineMesh sees a closed outline and builds the floor and
                        // ceiling.
                        UpdateTransform();
                        UpdateMesh();
                    }
                }
                else
                {
                    // This is logged even when the outline is already open and nothing changes.
                    Logger.Log("Open outline : " + m_transform.name + "\n");
                    if (m_isClosed)
                    {
                        // Delete last edge
                        int lastIndex = m_controlPoints.Count - 1;
                        m_controlEdges[lastIndex].Destroy();
                        m_controlEdges.RemoveAt(lastIndex);

                        // Delete last wall
                        m_controlWalls[lastIndex].Destroy();
                        m_controlWalls.RemoveAt(lastIndex);
                        // The last point no longer starts any wall once the outline is open, so
                        // its controller reference is cleared.
                        m_controlPoints[lastIndex].ManipulatorController.ControlWall = null;

                        m_isClosed = false;

                        UpdateTransform();
                        UpdateMesh();
                    }
                }
            }
        }

        public ControlOutlineManipulator Manipulator { get { return m_manipulator; } }

        public AABB AABB { get { return m_aabb; } }

        public CustomMeshCollider Collider { get { return m_meshCollider; } }
        public Transform Transform { get { return m_transform; } }

        // Points
        public List<ControlPoint> ControlPoints { get { return m_controlPoints; } }
        /// <summary>
        /// Returns null for an empty outline, and so does LastControlPoint below.
        /// </summary>
        public ControlPoint FirstControlPoint { get { return m_controlPoints.Count > 0 ? m_controlPoints[0] : null; } }
        public ControlPoint LastControlPoint { get { return m_controlPoints.Count > 0 ? m_controlPoints[m_controlPoints.Count - 1] : null; } }

        // Edges
        public List<ControlEdge> ControlEdges { get { return m_controlEdges; } }

        // Walls
        public List<ControlWall> ControlWalls { get { return m_controlWalls; } }

        /// <summary>
        /// The setter pushes the value to existing edges only. Edges created later read
        /// m_showEdgeMeasures in their constructor.
        /// </summary>
        public bool GUIShowEdgeMeasures
        {
            set
            {
                m_showEdgeMeasures = value;
                if (m_controlEdges != null && m_controlEdges.Count > 0)
                {
                    for (int i = 0; i < m_controlEdges.Count; ++i)
                    {
                        m_controlEdges[i].ToggleMeasure(m_showEdgeMeasures);
                    }
                }
            }
            get { return m_showEdgeMeasures; }
        }

        public bool GUIShowMesh
        {
            get { return ShowMesh; }
            // The change is routed through the property controller instead of calling ShowMesh
            // directly.
            set { m_propertyController.ToggleMeshVisibility(this, value); }
        }

        /// <summary>
        /// The visibility value itself lives on the manipulator. Picking follows the mesh, so a
        /// hidden mesh cannot be picked.
        /// </summary>
        public bool ShowMesh
        {
            get { return m_manipulator.ShowMesh; }
            set
            {
                m_manipulator.ShowMesh = value;

                m_pickable.IsActive = value;
                m_pickable.Node.RefreshVisibility();

                // The flat line surface stands in for the mesh only while the mesh is hidden and
                // lines are on. Showing the mesh always hides it.
                if (value)
                {
                    m_lineSurfaceRenderer.enabled = false;
                }
                else
                {
                    if (m_showLines)
                    {
                        m_lineSurfaceRenderer.enabled = true;
                    }
                }
            }
        }

        public bool AreLinesVisible { get { return m_showLines; } }

        /// <summary>
        /// Enables or disables the polyline renderer and keeps the line surface consistent with the
        /// mesh visibility.
        /// </summary>
        public void ShowLines(bool showLines)
        {
            m_showLines = showLines;
            m_lineRenderer.IsEnabled = m_showLines;

            if (m_showLines)
            {
                if (!m_manipulator.ShowMesh)
                {
                    m_lineSurfaceRenderer.enabled = true;
                }
            }
            else
            {
                m_lineSurfaceRenderer.enabled = false;
                // Hiding lines also turns the edge measures off. ToggleMeasures clears
                // m_showEdgeMeasures, so the measures stay off after the lines return.
                if (m_showEdgeMeasures) ToggleMeasures(false, false);
            }
        }

        /// <summary>
        /// Colour and width are applied before the toggle, so a line that becomes visible appears
        /// with the new style.
        /// </summary>
        public void ShowLines(bool showLines, Color lineColor, float linePixelWidth)
        {
            m_lineRenderer.Color = lineColor;
            m_lineRenderer.PixelWidth = linePixelWidth;
            ShowLines(showLines);
        }

        /// <summary>
        /// Applies to the existing points. Points added later pick up m_showPoints in AddPoint,
        /// InsertPoint, InsertPointOnEdge and SetPoints.
        /// </summary>
        public bool ShowPoints
        {
            get { return m_showPoints; }
            set
            {
                m_showPoints = value;
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].IsVisible = m_showPoints;
                }
            }
        }

        public string GUIWallsHeight
        {
            get { return WallsHeight; }
            set { m_propertyController.SetWallsHeight(this, value); }
        }
        /// <summary>
        /// The wall height is stored on the manipulator in meters and shown as millimeters for the
        /// "mm" unit, or as feet otherwise.
        /// </summary>
        public string WallsHeight
        {
            get
            {
                if (m_measureUnit == "mm")
                {
                    return MathUtils.FormatLengthMetric(m_manipulator.WallsHeight, MathUtils.MetricLengthFormat.Millimeters, false, false);
                }
                else
                {
                    return MathUtils.FormatLengthImperial(m_manipulator.WallsHeight, false, MathUtils.ImperialLengthFormat.Feet);
                }
            }
            set
            {
                // The text is parsed in the user's unit system into meters. A result of NaN means
                // the text could not be read, and the setter then leaves the height unchanged.
                var height = MathUtils.ParseLengthToMeters(value, m_measureUnit == "mm" ? UnitSystem.Metric : UnitSystem.Imperial);
                if (!float.IsNaN(height))
                {
                    m_manipulator.WallsHeight = height;

                    // Walls and the ceiling face depend on the height, so both the transform and
                    // the mesh are rebuilt.
                    UpdateTransform();
                    UpdateMesh();
                }
            }
        }

        public Color GUIWallsExternalColor
        {
            get { return WallsExternalColor; }
            set { m_propertyController.SetColor(this, ModeledPosColor.ExternalWalls, value); }
        }
        /// <summary>
        /// Stored on the manipulator as an RGB integer, and the getter decodes that integer back
        /// into a Color. The external colour is applied to the back face of the double-sided wall
        /// material.
        /// </summary>
        public Color WallsExternalColor
        {
            get { return MiscUtils.ParseRGBColorInteger(m_manipulator.WallsExternalColor); }
            set
            {
                uint colorInt = MiscUtils.RGBColorToInteger(value);
                m_manipulator.WallsExternalColor = colorInt;

                Color valueWithAlpha = value;
                // Only the RGB part comes from the new colour; the alpha the material already has
                // is kept. The internal, floor and ceiling setters below do the same.
                valueWithAlpha.a = m_doubleSidedWallMaterial.GetColor("_BackColor").a;
                m_doubleSidedWallMaterial.SetColor("_BackColor", valueWithAlpha);
            }
        }

        public Color GUIWallsInternalColor
        {
            get { return WallsInternalColor; }
            set { m_propertyController.SetColor(this, ModeledPosColor.InternalWalls, value); }
        }
        /// <summary>
        /// The internal colour is applied to the front face of the double-sided material and to the
        /// single-sided material. Both receive the alpha of the double-sided front colour.
        /// </summary>
        public Color WallsInternalColor
        {
            get { return MiscUtils.ParseRGBColorInteger(m_manipulator.WallsInternalColor); }
            set
            {
                uint colorInt = MiscUtils.RGBColorToInteger(value);
                m_manipulator.WallsInternalColor = colorInt;

                Color valueWithAlpha = value;
                valueWithAlpha.a = m_doubleSidedWallMaterial.GetColor("_FrontColor").a;
                m_doubleSidedWallMaterial.SetColor("_FrontColor", valueWithAlpha);
                m_singleSidedWallMaterial.SetColor("_Color", valueWithAlpha);
            }
        }

        public Color GUIFloorColor
        {
            get { return FloorColor; }
            set { m_propertyController.SetColor(this, ModeledPosColor.Floor, value); }
        }
        /// <summary>
        /// The floor colour drives material slot 2, which is used by submesh 2 and by the flat line
        /// surface.
        /// </summary>
        public Color FloorColor
        {
            get { return MiscUtils.ParseRGBColorInteger(m_manipulator.FloorColor); }
            set
            {
                uint colorInt = MiscUtils.RGBColorToInteger(value);
                m_manipulator.FloorColor = colorInt;

                Color valueWithAlpha = value;
                valueWithAlpha.a = m_floorMaterial.GetColor("_Color").a;
                m_floorMaterial.SetColor("_Color", valueWithAlpha);
            }
        }

        public Color GUICeilingColor
        {
            get { return CeilingColor; }
            set { m_propertyController.SetColor(this, ModeledPosColor.Ceiling, value); }
        }
        /// <summary>
        /// The ceiling colour drives material slot 3, which is used by submesh 3.
        /// </summary>
        public Color CeilingColor
        {
            get { return MiscUtils.ParseRGBColorInteger(m_manipulator.CeilingColor); }
            set
            {
                uint colorInt = MiscUtils.RGBColorToInteger(value);
                m_manipulator.CeilingColor = colorInt;

                Color valueWithAlpha = value;
                valueWithAlpha.a = m_ceilingMaterial.GetColor("_Color").a;
                m_ceilingMaterial.SetColor("_Color", valueWithAlpha);
            }
        }

        public float LinePixelWidth { get { return m_lineRenderer.PixelWidth; } set { m_lineRenderer.PixelWidth = value; } }
        public Color LineColor { get { return m_lineRenderer.Color; } set { m_lineRenderer.Color = value; } }

        public ModeledPosPropertyController PropertyController { get { return m_propertyController; } }

        /// <summary>
        /// Setting the same value twice does nothing because of the m_isFaded checks. The colour
        /// setters write to the stored original materials, so colour changes made while faded show
        /// up only after fading is turned off.
        /// </summary>
        public bool Fade
        {
            get { return m_isFaded; }
            set
            {
                if (value)
                {
                    if (!m_isFaded)
                    {
                        // Both faded materials take the single-sided wall colour, which is the
                        // internal wall colour, with alpha forced to 0.5.
                        Color finalColor = m_singleSidedWallMaterial.GetColor("_Color");
                        finalColor.a = 0.5f;

                        Material fadedSingleSided = new Material(GraphicsManager.GetInstance().m_transparentShader);
                        fadedSingleSided.name = "Walls_1side_faded";
                        fadedSingleSided.color = finalColor;
                        fadedSingleSided.SetTexture("_Cube", GraphicsManager.GetInstance().m_envDiffuseCubeMap);

                        Material fadedDoubleSided = new Material(GraphicsManager.GetInstance().m_transparentShader);
                        fadedDoubleSided.name = "Walls_2sides_faded";
                        fadedDoubleSided.color = finalColor;
                        fadedDoubleSided.SetTexture("_Cube", GraphicsManager.GetInstance().m_envDiffuseCubeMap);

                        // Unity hands back a copy of the shared-materials array, so the modified
                        // array must be assigned back before the renderer uses it.
                        var materials = m_meshRenderer.sharedMaterials;
                        materials[0] = fadedSingleSided;
                        materials[1] = fadedDoubleSided;
                        m_meshRenderer.sharedMaterials = materials;

                        m_isFaded = true;
                    }
                }
                else
                {
                    if (m_isFaded)
                    {
                        // The faded materials were created here and are referenced only by the
                        // renderer, so they are destroyed before the originals are put back.
                        var materials = m_meshRenderer.sharedMaterials;
                        GameObject.Destroy(materials[0]);
                        GameObject.Destroy(materials[1]);

                        materials[0] = m_singleSidedWallMaterial;
                        materials[1] = m_doubleSidedWallMaterial;
                        m_meshRenderer.sharedMaterials = materials;

                        m_isFaded = false;
                    }
                }
            }
        }

        #endregion Properties

        #region Constructors & Destructors

        /// <summary>
        /// The transform must carry a MeshFilter, MeshRenderer, Pickable and CustomMeshCollider,
        /// and the renderer must have at least four shared materials. The outline starts empty and
        /// open.
        /// </summary>
        public ControlOutline(ControlOutlineManipulator manipulator, IManipulatorControllerListener manipulatorControllerListener, ModeledPosPropertyController propertyController,
            Transform transform, Color lineColor, float linePixelRadius)
        {
            m_manipulator = manipulator;
            m_manipulatorControllerListener = manipulatorControllerListener;
            m_propertyController = propertyController;

            m_transform = transform;

            // Meshes References
            m_meshFilter = m_transform.GetComponent<MeshFilter>();
            m_meshRenderer = m_transform.GetComponent<MeshRenderer>();
            m_pickable = m_transform.GetComponent<Pickable>();
            m_meshCollider = m_transform.GetComponent<CustomMeshCollider>();
            // The filter's shared mesh is rebuilt in place by UpdateOutlineMesh, and the collider
            // is given that same mesh object.
            m_mesh = m_meshFilter.sharedMesh;
            m_meshCollider.SetMesh(m_mesh);

            Material[] materials = m_meshRenderer.sharedMaterials;
            m_singleSidedWallMaterial = materials[0];
            m_doubleSidedWallMaterial = materials[1];
            m_floorMaterial = materials[2];
            m_ceilingMaterial = materials[3];
            m_isFaded = false;

            // Generation data
            m_triangulator = new TriangulatorEC();

            m_controlPoints = new List<ControlPoint>();
            m_controlEdges = new List<ControlEdge>();
            m_controlWalls = new List<ControlWall>();

            m_plane = null;
            m_aabb = new AABB();

            m_isClosed = false;

            m_wallVertexCountOnLastMeshUpdate = -1;

            m_showLines = false;
            m_showPoints = false;
            m_showEdgeMeasures = false;

            m_isUpdatingMesh = false;

            m_shapeSelfIntersects = false;

            // This must run before the property self-assignments below, because the ShowMesh
            // setter touches m_lineSurfaceRenderer.
            InitializeRendering(linePixelRadius, lineColor);

            // Each self-assignment reads the value stored on the manipulator and pushes it through
            // the setter, which syncs picking, line-surface visibility and material colours with
            // that stored state.
            ShowMesh = ShowMesh;
            WallsExternalColor = WallsExternalColor;
            WallsInternalColor = WallsInternalColor;
            FloorColor = FloorColor;
            CeilingColor = CeilingColor;

            // Initialize static data
            if (m_cameraTransform == null)
            {
                m_cameraTransform = CameraController.Main.transform;
            }
            // The unit is read once for all outlines. Without a GuidelineManager it falls back to
            // "mm", meaning metric.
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

            // Initial update
            UpdateTransform();
            UpdateMesh();
        }

        /// <summary>
        /// Creates two children at the outline's local origin with identity rotation, so vertices
        /// built with m_transform.InverseTransformPoint line up in the outline's local space.
        /// </summary>
        void InitializeRendering(float linePixelRadius, Color lineColor)
        {
            GameObject lineGb = new GameObject("line");
            Transform lineTransform = lineGb.transform;
            lineTransform.parent = m_transform;
            lineTransform.localPosition = Vector3.zero;
            lineTransform.localRotation = Quaternion.identity;
            m_lineRenderer = lineGb.AddComponent<HUDLineRenderer>();
            m_lineRenderer.Color = lineColor;
            m_lineRenderer.PixelWidth = linePixelRadius;
            // The polyline is drawn as an overlay. Its pixel width is set from the constructor's
            // linePixelRadius argument.
            m_lineRenderer.Overlay = true;

            GameObject lineSurfaceGb = new GameObject("lineSurface");
            Transform lineSurfaceTransform = lineSurfaceGb.transform;
            lineSurfaceTransform.parent = m_transform;
            lineSurfaceTransform.localPosition = Vector3.zero;
            lineSurfaceTransform.localRotation = Quaternion.identity;
            m_lineSurfaceRenderer = lineSurfaceGb.AddComponent<MeshRenderer>();
            // The line surface shares the floor material, so it carries the floor colour.
            m_lineSurfaceRenderer.sharedMaterial = m_floorMaterial;
            MeshFilter lineSurfaceFilter = lineSurfaceGb.AddComponent<MeshFilter>();
            m_lineSurfaceMesh = new Mesh();
            lineSurfaceFilter.sharedMesh = m_lineSurfaceMesh;
        }

        #endregion Constructors & Destructors

        #region Points, Edges, Walls & Openings

        /////////////////////////////////////////////////
        // Points, Edges, Walls & Openings
        /////////////////////////////////////////////////

        public void AddPoint(ControlPoint point)
        {
            // Do we need to create an edge?
            if (m_controlPoints.Count > 0)
            {
                // With one point the new edge runs from that point to the new one. An open outline
                // appends an edge from the last point, while a closed outline inserts the new
                // point just before the closing edge.
                ControlEdge edge = null;
                ControlWall wall = null;
                if (m_controlPoints.Count > 1)
                {
                    if (m_isClosed)
                    {
                        // Closed case: the old closing edge is redirected to end at the new point,
                        // and a new closing edge runs from it back to the first point. For A,B,C
                        // with edges AB, BC, CA, adding D gives AB, BC, CD, DA.
                        m_controlEdges[m_controlEdges.Count - 1].End = point;
                        edge = new ControlEdge(this, point, FirstControlPoint, m_showEdgeMeasures);
                        wall = new ControlWall(this, edge);
                        // The new point owns the new closing wall. The previous last point keeps
                        // its wall, which now ends at the new point.
                        point.ManipulatorController.ControlWall = wall;
                    }
                    else
                    {
                        edge = new ControlEdge(this, LastControlPoint, point, m_showEdgeMeasures);
                        wall = new ControlWall(this, edge);
                        // In the open case the wall starts at the previous last point, so that
                        // point's controller takes it.
                        LastControlPoint.ManipulatorController.ControlWall = wall;
                    }
                }
                else
                {
                    edge = new ControlEdge(this, LastControlPoint, point, m_showEdgeMeasures);
                    wall = new ControlWall(this, edge);
                    LastControlPoint.ManipulatorController.ControlWall = wall;
                }
                if (edge != null) m_controlEdges.Add(edge);
                if (wall != null)
                {
                    // A new wall copies the line style of the wall before it, if that wall shows
                    // lines. Walls beyond the first therefore keep one consistent look.
                    if (m_controlWalls.Count > 0)
                    {
                        ControlWall lastWall = m_controlWalls[m_controlWalls.Count - 1];
                        if (lastWall.AreLinesVisible)
                        {
                            // Propagate the lines attributes to the last created wall
                            wall.ShowLines(true, lastWall.LinesColor, lastWall.LinesPixelWidth);
                        }
                    }
                    m_controlWalls.Add(wall);
                }

                m_controlPoints.Add(point);
                point.IsVisible = m_showPoints;
                point.ManipulatorController.AddListener(this);
                // Re-applies the current line state to the whole outline, which also refreshes the
                // line surface visibility.
                ShowLines(m_showLines);
            }
            else
            {
                // There must be no wall nor edge to delete there
                SetPoints(new List<ControlPoint>() { point });
            }

            UpdateTransform();
            UpdateMesh();
        }

        /// <summary>
        /// Tests every pair of outline segments in the X-Z plane; the segment from the last point
        /// back to the first is always included, whether or not the outline is closed. When no
        /// crossing is found and the outline is closed, clockwise points are reversed.
        /// </summary>
        void CheckShapeValidity()
        {
            m_shapeSelfIntersects = false;
            int pointCount = m_controlPoints.Count;
            for (int i = 0; i < pointCount - 1; ++i)
            {
                Vector3 vi = m_controlPoints[i].WorldPosition;
                Vector3 vni = m_controlPoints[i + 1].WorldPosition;

                Segment2 segi = new Segment2(new Vector2(vi.x, vi.z), new Vector2(vni.x, vni.z));
                // Each segment is shortened slightly, so neighbouring segments that only share an
                // endpoint, including segment 0 and the closing segment, are not counted as
                // crossing.
                segi.extent -= 0.0001f;

                for (int j = i + 1; j < m_controlPoints.Count; ++j)
                {
                    Vector3 vj = m_controlPoints[j].WorldPosition;
                    // When j is the last index, the segment wraps back to point 0.
                    Vector3 vnj = m_controlPoints[j < pointCount - 1 ? j + 1 : 0].WorldPosition;
                    Segment2 segj = new Segment2(new Vector2(vj.x, vj.z), new Vector2(vnj.x, vnj.z));
                    segj.extent -= 0.0001f;

                    if (DoSegment2Segment2Intersect(segi, segj))
                    {
                        m_shapeSelfIntersects = true;
                        break;
                    }
                }

                // One crossing is enough, so both loops stop at the first one found.
                if (m_shapeSelfIntersects) break;
            }

            if (!m_shapeSelfIntersects)
            {
                // Check points orientation
                if (m_isClosed && ArePointsClockwise())
                {
                    // Reversing in place changes m_controlPoints itself. SetPoints below is then
                    // handed that same list and rebuilds the open chain in the new order.
                    m_controlPoints.Reverse();

                    // Backup closed state
                    bool isClosed = m_isClosed;

                    // Backup lines settings
                    bool hideWallsLines = false;
                    Color linesColor = Color.white;
                    float linesPixelWidth = 0f;
                    // SetPoints destroys every wall, so the first wall's line visibility, colour
                    // and width are recorded here and reapplied to all new walls afterwards.
                    if (m_controlWalls != null && m_controlWalls.Count > 0)
                    {
                        ControlWall firstWall = m_controlWalls[0];
                        hideWallsLines = firstWall.AreLinesVisible;
                        linesColor = firstWall.LinesColor;
                        linesPixelWidth = firstWall.LinesPixelWidth;
                    }

                    SetPoints(m_controlPoints);

                    // Close outline if it was
                    if (isClosed) IsClosed = true;

                    // Show walls lines again if they were visible
                    if (hideWallsLines)
                    {
                        for (int i = 0; i < m_controlWalls.Count; ++i)
                        {
                            m_controlWalls[i].ShowLines(true, linesColor, linesPixelWidth);
                        }
                    }

                    // The manipulator's controllers are reversed as well, so they keep the same
                    // order as the points.
                    m_manipulator.Controllers.Reverse();
                }
            }
        }

        /// <summary>
        /// Returns true when the points run clockwise in the X-Z plane, seen with x to the right
        /// and z upward. An empty outline, a single point or a zero-area shape returns false.
        /// </summary>
        bool ArePointsClockwise()
        {
            int pointCount = m_controlPoints.Count;
            if (pointCount > 0)
            {
                // Use a local origin to avoid bad precision in float sign results in edge cases (very thin and large outlines)
                float xc = float.PositiveInfinity;
                float zc = float.PositiveInfinity;
                for (int i = 0; i < pointCount; ++i)
                {
                    Vector3 po = m_controlPoints[i].WorldPosition;
                    // The origin moves to the minimum x and z, so every offset is non-negative and
                    // the products below stay small for outlines far from the world origin.
                    if (po.x < xc)xc = po.x;
                    if (po.z < zc) zc = po.z;
                }

                float sum = 0f;
                Vector3 previousPo = m_controlPoints[0].WorldPosition;
                for (int i = 1; i <= pointCount;++i)
                {
                    Vector3 po;
                    if (i < pointCount)
                    {
                        po = m_controlPoints[i].WorldPosition;
                    }
                    // Close outline calculation
                    else
                    {
                        po = m_controlPoints[0].WorldPosition;
                    }

                    // Summed over all edges including the closing one, this term is minus twice
                    // the signed area. For (0,0),(1,0),(1,1) the sum is -1, giving false; for
                    // (0,0),(1,1),(1,0) it is +1, giving true.
                    sum += (po.x - xc) * (previousPo.z - zc) - (previousPo.x - xc) * (po.z - zc);

                    previousPo = po;
                }
                
                return sum > 0f;
            }
            return false;
        }

        /// <summary>
        /// Replaces the whole outline with an open chain through the given list and takes that list
        /// as its own, so the caller must not keep changing it. It does not rebuild the mesh;
        /// callers follow it with UpdateMesh.
        /// </summary>
        public void SetPoints(List<ControlPoint> points)
        {
            // A null or empty list is logged and ignored, and the current outline is left
            // unchanged.
            if (points == null || points.Count == 0)
            {
                Logger.Log("points list is undefined\n");
                return;
            }

            // Init plane
            m_plane = new Plane3(Vector3.up, points[0].WorldPosition);

            // Reset closed state
            m_isClosed = false;

            // Remove previous ControlManipulators
            if (m_controlPoints != null && m_controlPoints.Count > 0)
            {
                // Old points are only detached as listeners, not destroyed; old edges and walls
                // are destroyed.
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].ManipulatorController.RemoveListener(this);
                }
            }

            // Destroy previous ControlEdges
            if (m_controlEdges != null && m_controlEdges.Count > 0)
            {
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    m_controlEdges[i].Destroy();
                }
            }

            // Destroy previous ControlWalls
            if (m_controlWalls != null && m_controlWalls.Count > 0)
            {
                for (int i = 0; i < m_controlWalls.Count; ++i)
                {
                    m_controlWalls[i].Destroy();
                }
            }

            // Fill ControlPoints
            m_controlPoints = points;

            // Fill ControlEdges & ControlWalls
            if (m_controlPoints.Count > 1)
            {
                m_controlEdges = new List<ControlEdge>(points.Count - 1);
                m_controlWalls = new List<ControlWall>(points.Count - 1);
                for (int i = 0; i < m_controlPoints.Count - 1 ; ++i)
                {
                    ControlPoint startPoint = m_controlPoints[i];
                    ControlPoint endPoint = m_controlPoints[i + 1];
                    ControlEdge edge = new ControlEdge(this, startPoint, endPoint, m_showEdgeMeasures);
                    m_controlEdges.Add(edge);
                    ControlWall w = new ControlWall(this, edge);
                    // Each start point's controller receives the wall that starts at it. The last
                    // point of the open chain is not given one here.
                    startPoint.ManipulatorController.ControlWall = w;
                    m_controlWalls.Add(w);
                }

                UpdateTransform();
                ShowLines(m_showLines);
            }
            else
            {
                // With a single point there are no edges or walls, and the old lists are just
                // emptied.
                m_controlEdges.Clear();
                m_controlWalls.Clear();
            }

            // Update points state
            for (int i = 0; i < m_controlPoints.Count; ++i)
            {
                ControlPoint cp = m_controlPoints[i];
                cp.ManipulatorController.AddListener(this);
                cp.IsVisible = m_showPoints;
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to Count; Count appends through AddPoint. Otherwise the new
        /// point goes in before the point currently at index.
        /// </summary>
        public void InsertPoint(ControlPoint point, int index)
        {
            if (index < 0 || index > m_controlPoints.Count)
            {
                Logger.LogError("Insert point index is out of range : " + index + "\n");
                return;
            }

            // Insert at end : add point
            if (index == m_controlPoints.Count)
            {
                AddPoint(point);
            }
            else
            {
                // Insert point in middle of two points : current point will be the last point of the first edge/wall and the first point of the second edge/wall

                // Assign previous edge's end to the new point
                // Special case : inserting the first point when the shape is open

                int prevEdgeIndex = index - 1;
                // Index 0 on an open outline has no incoming edge, so only the new edge from the
                // new point to the old first point is created.
                if (prevEdgeIndex < 0)
                {
                    // Only a closed shape has an edge ending on the first point
                    if (m_isClosed)
                    {
                        m_controlEdges[m_controlEdges.Count - 1].End = point;
                    }
                }
                else
                {
                    // For open A,B,C and index 1, edge AB becomes AX and the new edge XB is
                    // inserted at 1, giving AX, XB, BC.
                    m_controlEdges[prevEdgeIndex].End = point;
                }

                // Insert a new edge/wall
                ControlEdge newEdge = new ControlEdge(this, point, m_controlPoints[index], m_showEdgeMeasures);
                ControlWall newWall = new ControlWall(this, newEdge);
                m_controlEdges.Insert(index, newEdge);
                m_controlWalls.Insert(index, newWall);
                // After the insert, the wall at index+1 is the one that used to start at the
                // displaced point. The new wall copies its line style when it shows lines.
                if (index + 1 < m_controlWalls.Count)
                {
                    ControlWall nextWall = m_controlWalls[index + 1];
                    if (nextWall.AreLinesVisible)
                    {
                        // Propagate the lines attributes to the last created wall
                        newWall.ShowLines(true, nextWall.LinesColor, nextWall.LinesPixelWidth);
                    }
                }

                Logger.Log("Insert point at : " + index + " in point list count : " + m_controlPoints.Count + "\n");

                // Insert the new point
                m_controlPoints.Insert(index, point);
                // The inserted point starts the new edge, so it owns the new wall. This keeps wall
                // i starting at point i.
                point.ManipulatorController.ControlWall = newWall;
                point.IsVisible = m_showPoints;
                point.ManipulatorController.AddListener(this);
                UpdateTransform();
                UpdateMesh();
            }
        }

        /// <summary>
        /// Splits the given edge: it keeps its start and now ends at the new point, and a new edge
        /// runs from the new point to the old end. An edge that is not in this outline is logged
        /// and nothing changes.
        /// </summary>
        public void InsertPointOnEdge(ControlPoint point, ControlEdge edge)
        {
            int edgeIndex = GetEdgeIndex(edge);
            if (edgeIndex >= 0)
            {
                ControlPoint nextPoint = edge.End;
                edge.End = point;
                ControlEdge newEdge = new ControlEdge(this, point, nextPoint, m_showEdgeMeasures);
                m_controlEdges.Insert(edgeIndex + 1, newEdge);
                // The wall at edgeIndex belongs to the edge being split. The new wall copies its
                // line style when its lines are visible.
                ControlWall nextWall = m_controlWalls[edgeIndex];
                ControlWall newWall = new ControlWall(this, newEdge);
                if (nextWall.AreLinesVisible)
                {
                    newWall.ShowLines(true, nextWall.LinesColor, nextWall.LinesPixelWidth);
                }
                m_controlWalls.Insert(edgeIndex + 1, newWall);

                Logger.Log("Insert point at : " + (edgeIndex + 1) + " in point list count : " + m_controlPoints.Count + "\n");

                // Insert the new point
                m_controlPoints.Insert(edgeIndex + 1, point);
                point.ManipulatorController.ControlWall = newWall;
                point.IsVisible = m_showPoints;
                point.ManipulatorController.AddListener(this);
                UpdateTransform();
                UpdateMesh();
            }
            else
            {
                Logger.LogError("Unable to find edge to insert point on outline\n");
            }
        }

        /// <summary>
        /// Removes the point and merges its incoming and outgoing edges. An unknown point is logged
        /// and ignored.
        /// </summary>
        public void RemovePoint(ControlPoint point)
        {
            int pointIndex = GetPointIndex(point);
            if (pointIndex >= 0)
            {
                // Update ControlEdges & ControlWalls
                if (m_isClosed || (!m_isClosed && pointIndex != m_controlPoints.Count - 1))
                {
                    ControlEdge currentEdge = m_controlEdges[pointIndex];

                    int previousEdgeIndex = pointIndex - 1;
                    if (previousEdgeIndex < 0)
                    {
                        // At index 0 the incoming edge, if any, is the closing edge, which is the
                        // last in the list.
                        previousEdgeIndex = m_controlEdges.Count - 1;
                    }

                    // On an open outline the first point has no incoming edge, so nothing is
                    // redirected. For closed A,B,C,D, removing B turns AB into AC and drops BC.
                    if (m_isClosed || pointIndex > 0) m_controlEdges[previousEdgeIndex].End = currentEdge.End;

                    m_controlEdges[pointIndex].Destroy();
                    m_controlEdges.RemoveAt(pointIndex);

                    m_controlWalls[pointIndex].Destroy();
                    m_controlWalls.RemoveAt(pointIndex);
                }
                else
                {
                    // The last point of an open outline only ends an edge, so that incoming edge
                    // and its wall are removed. A lone point has neither.
                    int edgeIndex = pointIndex - 1;
                    if (edgeIndex >= 0)
                    {
                        m_controlEdges[edgeIndex].Destroy();
                        m_controlEdges.RemoveAt(edgeIndex);

                        m_controlWalls[edgeIndex].Destroy();
                        m_controlWalls.RemoveAt(edgeIndex);
                    }
                }

                // Remove ControlPoint
                point.ManipulatorController.RemoveListener(this);
                // The point is destroyed here, unlike in SetPoints. A closed outline stays flagged
                // closed even with fewer than three points, and UpdateOutlineMesh then produces an
                // empty mesh.
                point.Destroy();
                m_controlPoints.RemoveAt(pointIndex);

                UpdateTransform();
                UpdateMesh();
            }
            else
            {
                Logger.LogError("Unable to find point\n");
            }
        }

        /// <summary>
        /// Linear search that returns the first matching index, or -1 when the edge is not in this
        /// outline. GetPointIndex below works the same way.
        /// </summary>
        public int GetEdgeIndex(ControlEdge edge)
        {
            int count = m_controlEdges.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_controlEdges[i] == edge)
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetPointIndex(ControlPoint point)
        {
            int count = m_controlPoints.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_controlPoints[i] == point)
                {
                    return i;
                }
            }
            return -1;
        }

        public ControlWall GetEdgeWall(ControlEdge edge)
        {
            int edgeIndex = GetEdgeIndex(edge);
            // Relies on wall i belonging to edge i.
            if (edgeIndex >= 0) return m_controlWalls[edgeIndex];
            return null;
        }

        #endregion Points, Edges, Walls & Openings

        #region Shape

        /////////////////////////////////////////////////
        // Shape
        /////////////////////////////////////////////////

        public void UpdateTransform()
        {
            // Each edge and wall refreshes its transform. The AABB is then rebuilt from the
            // points' world positions only, so wall height does not contribute to it.
            if (m_controlEdges != null)
            {
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    m_controlEdges[i].UpdateTransform();
                }
            }

            if (m_controlWalls != null)
            {
                for (int i = 0; i < m_controlWalls.Count; ++i)
                {
                    m_controlWalls[i].UpdateTransform(true);
                }
            }

            // Update AABB
            m_aabb.Reset();
            if (m_controlPoints != null)
            {
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_aabb.Encapsulate(m_controlPoints[i].WorldPosition);
                }
            }
        }

        #endregion Shape

        #region Intersection & Collisions

        /////////////////////////////////////////////////
        // Intersection & Collisions
        /////////////////////////////////////////////////

        bool GetRayOpeningsIntersection(Ray ray, out Vector3 wallPlaneInter, out ControlOpening interControlOpening)
        {
            // Tests every opening of every wall. Among the openings hit, it keeps the one whose
            // wall-plane intersection lies nearest the camera, using squared distance.
            wallPlaneInter = Vector3.zero;
            interControlOpening = null;
            Vector3 cameraPos = m_cameraTransform.position;
            float closestRayWallDistSq = float.PositiveInfinity;

            for (int i = 0; i < m_controlWalls.Count; ++i)
            {
                ControlWall wall = m_controlWalls[i];
                List<ControlOpening> openings = m_controlWalls[i].ControlOpenings;
                if (openings != null && openings.Count > 0)
                {
                    for (int j = 0; j < openings.Count; ++j)
                    {
                        ControlOpening co = openings[j];
                        if (co.TestRayIntersection(ray))
                        {
                            // Keep the closest one
                            Vector3 ri;
                            if (wall.GetPlaneRayIntersection(ray, out ri))
                            {
                                // Distance is measured from the shared camera transform, not from
                                // the ray origin.
                                float distSq = (ri - cameraPos).sqrMagnitude;
                                if (distSq < closestRayWallDistSq)
                                {
                                    closestRayWallDistSq = distSq;
                                    interControlOpening = co;
                                    wallPlaneInter = ri;
                                }
                            }
                        }
                    }
                }
            }

            return interControlOpening != null;
        }

        public bool GetRayOutlineIntersection(Ray ray, ref HitInfo hitInfo)
        {
            // Resets the caller's instance first, so it must not be null.
            hitInfo.Reset();

            // Test with edges
            if (m_controlEdges != null)
            {
                Vector3 interPoint = Vector3.zero;
                // Edges are tested in list order and the first hit wins; the result is not the
                // nearest edge.
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    ControlEdge edge = m_controlEdges[i];
                    if (edge.GetRayIntersection(ray, ref interPoint))
                    {
                        // The edge's start point is checked before its end point, so a ray near a
                        // corner reports a Point hit at that point's exact position.
                        if (edge.Start.TestRayIntersection(ray))
                        {
                            hitInfo.intersectionType = OutlineIntersectionType.Point;
                            hitInfo.interControlShape = edge.Start;
                            hitInfo.inter = edge.Start.WorldPosition;
                        }
                        else if (edge.End.TestRayIntersection(ray))
                        {
                            hitInfo.intersectionType = OutlineIntersectionType.Point;
                            hitInfo.interControlShape = edge.End;
                            hitInfo.inter = edge.End.WorldPosition;
                        }
                        else
                        {
                            hitInfo.intersectionType = OutlineIntersectionType.Edge;
                            hitInfo.interControlShape = edge;
                            hitInfo.inter = interPoint;
                        }

                        return true;
                    }
                }
            }

            // Test with openings
            Vector3 inter;
            ControlOpening interControlOpening;
            if (GetRayOpeningsIntersection(ray, out inter, out interControlOpening))
            {
                hitInfo.intersectionType = OutlineIntersectionType.Opening;
                hitInfo.interControlShape = interControlOpening;
                hitInfo.inter = inter;
                return true;
            }

            return false;
        }

        public bool GetRayOutlinePlaneIntersection(Ray ray, out Vector3 inter)
        {
            // Uses the horizontal plane set by SetPoints, which passes through the first point.
            return MathUtils.GetRay3Plane3Intersection(ray, m_plane, out inter);
        }

        public bool GetRayOutlineSurfaceIntersection(Ray ray, out Vector3 inter)
        {
            // A hit counts only when the plane intersection falls inside the outline polygon.
            return MathUtils.GetRay3Plane3Intersection(ray, m_plane, out inter) && IsPointInsideOutline(inter);
        }

        public bool GetRayOutlineMeshIntersection(Ray ray, out Vector3 inter)
        {
            CustomRaycastHit hitInfo;
            // Casts against this outline's own mesh collider with no distance limit, restricted to
            // pickable layers.
            if (m_meshCollider.RayCast(ray, out hitInfo, float.PositiveInfinity, Layers.LayerDefines.allPickablesMask))
            {
                inter = hitInfo.point;
                return true;
            }
            inter = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Even-odd test in the X-Z plane that counts edge crossings lying at larger x than the
        /// point; height is ignored. The loop starts with the last-to-first edge, so the polygon is
        /// treated as closed even when the outline is open.
        /// </summary>
        bool IsPointInsideOutline(Vector3 point)
        {
            if (m_controlPoints == null || m_controlPoints.Count == 0)
            {
                return false;
            }

            // Method: even-odd crossing test
            bool oddNodes = false;

            Vector3 v0 = m_controlPoints[m_controlPoints.Count - 1].WorldPosition;
            for (int i = 0; i < m_controlPoints.Count; ++i)
            {
                Vector3 v1 = m_controlPoints[i].WorldPosition;
                Vector3 previousV = v0;
                v0 = v1;

                // This branch handles edges going down in z across the point's level. The
                // half-open z ranges in both branches stop a vertex lying exactly on that level
                // from being counted twice.
                if (point.z < previousV.z)
                {
                    if (v1.z <= point.z)
                    {
                        float a = (point.z - v1.z) * (previousV.x - v1.x);
                        float b = (point.x - v1.x) * (previousV.z - v1.z);
                        // Dividing by the positive z span shows that a > b means the edge crosses
                        // the point's z level at an x greater than the point's x.
                        if (a > b)
                        {
                            oddNodes = !oddNodes;
                        }
                    }
                }
                else if (point.z < v1.z)
                {
                    float a = (point.z - v1.z) * (previousV.x - v1.x);
                    float b = (point.x - v1.x) * (previousV.z - v1.z);
                    // The z span is negative here, so the comparison flips. For the square
                    // (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edge at x=2 counts, giving
                    // one crossing, so the point is inside.
                    if (a < b)
                    {
                        oddNodes = !oddNodes;
                    }
                }
            }
            
            return oddNodes;
        }

        #endregion Intersection & Collisions

        #region Edition

        /////////////////////////////////////////////////
        // Edition
        /////////////////////////////////////////////////

        public void Draw()
        {
            // Draw edges
            if (m_controlEdges != null && m_controlEdges.Count > 0)
            {
                // Points are drawn after edges.
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    m_controlEdges[i].Draw();
                }
            }

            // Draw points
            if (m_controlPoints != null && m_controlPoints.Count > 0)
            {
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].Draw();
                }
            }
        }

        #endregion Edition

        #region Drag

        /////////////////////////////////////////////////
        // Drag
        /////////////////////////////////////////////////

        public override void DragMove(Vector3 offset)
        {
            if (m_controlPoints != null)
            {
                // Moving the outline means moving every point by the same offset. The drag begin
                // and end calls below are forwarded the same way.
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].DragMove(offset);
                }
            }
        }

        public override void OnDragBegin()
        {
            if (m_controlPoints != null)
            {
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].OnDragBegin();
                }
            }
        }

        public override void OnDragEnd()
        {
            if (m_controlPoints != null)
            {
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    m_controlPoints[i].OnDragEnd();
                }
            }
        }

        #endregion Drag

        #region Mesh

        /////////////////////////////////////////////////
        // Mesh
        /////////////////////////////////////////////////

        public void UpdateMesh()
        {
            // CheckShapeValidity runs first because it may reorder the points and rebuild the
            // edges and walls that the mesh generation reads.
            if (m_isUpdatingMesh) return;

            CheckShapeValidity();

            m_isUpdatingMesh = true;

            UpdateOutlineMesh();
            UpdateLineMesh();

            m_isUpdatingMesh = false;
        }

        void UpdateOutlineMesh()
        {
            // Only a closed outline with at least three points gets geometry. Otherwise both
            // meshes are emptied, and the collider and snap data are refreshed so nothing stale
            // can be hit.
            if (!m_isClosed || m_controlPoints == null || m_controlPoints.Count < 3)
            {
                m_mesh.Clear();
                m_lineSurfaceMesh.Clear();
                m_mesh.RecalculateBounds();

                // reflect newly calculated AABB to allow culling process
                m_meshCollider.SetMesh(m_mesh);
                if(SnapManager.GetInstance() != null) SnapManager.GetInstance().InvalidateMeshColliderData(m_meshCollider);

                return;
            }

            // Triangulate
            int indexCount = m_controlPoints.Count;
            bool hasLinesSurface = true;
            // The polygon is projected onto X-Z using world positions, and its triangle indexes
            // refer to point order.
            List<Vector2> vertices = new List<Vector2>(indexCount);
            for (int i = 0; i < indexCount; ++i)
            {
                Vector3 po = m_controlPoints[i].WorldPosition;
                vertices.Add(new Vector2(po.x, po.z));
            }
            List<int> lineTriangles = null;
            if (!m_shapeSelfIntersects) lineTriangles = m_triangulator.Triangulate(vertices);
            // A self-intersecting shape or a failed triangulation leaves out the floor, the
            // ceiling and the line surface, and only the walls are built.
            if (lineTriangles == null || lineTriangles.Count == 0) { hasLinesSurface = false; m_lineSurfaceMesh.Clear(); }

            // Generate meshes & lines buffers
            List<Vector3> verticesData = new List<Vector3>();
            List<Vector3> normalsData = new List<Vector3>();
            List<Vector2> uvData = new List<Vector2>();
            List<int> transparentTriangles = new List<int>();
            List<int> wallTriangles = new List<int>();
            // Walls append their vertices to the shared lists. Walls with openings write their
            // triangles to submesh 1, and all other walls to submesh 0.
            for (int i = 0; i < m_controlWalls.Count; ++i)
            {
                ControlWall wall = m_controlWalls[i];
                if (wall.HasOpenings) wall.GenerateMesh(transparentTriangles, verticesData, normalsData, uvData);
                else wall.GenerateMesh(wallTriangles, verticesData, normalsData, uvData);
            }

            Vector3[] wholeVertices;
            Vector3[] wholeNormals;
            Vector2[] wholeUv;
            Vector3[] linesVertices = null;
            Vector3[] linesNormals = null;
            Vector2[] linesUv = null;
            // Build mesh
            if (m_wallVertexCountOnLastMeshUpdate == m_controlPoints.Count)
            {
                wholeVertices = m_mesh.vertices;
                wholeNormals = m_mesh.normals;
                wholeUv = m_mesh.uv;
                if (hasLinesSurface)
                {
                    linesVertices = m_lineSurfaceMesh.vertices;
                    linesNormals = m_lineSurfaceMesh.normals;
                    linesUv = m_lineSurfaceMesh.uv;
                }
            }
            else
            {
                // The vertex layout is wall vertices, then n floor-level vertices, then n ceiling
                // vertices. With V wall vertices and 4 points the arrays hold V+8 entries: floor
                // at V..V+3 and ceiling at V+4..V+7.
                m_mesh.Clear();
                int verticesCount = verticesData.Count;
                m_wallVertexCountOnLastMeshUpdate = verticesCount;
                if (hasLinesSurface) verticesCount += 2 * indexCount;
                wholeVertices = new Vector3[verticesCount];
                wholeNormals = new Vector3[verticesCount];
                wholeUv = new Vector2[verticesCount];
                verticesData.CopyTo(wholeVertices);
                normalsData.CopyTo(wholeNormals);
                uvData.CopyTo(wholeUv);

                if (hasLinesSurface)
                {
                    m_lineSurfaceMesh.Clear();
                    linesVertices = new Vector3[indexCount];
                    linesNormals = new Vector3[indexCount];
                    linesUv = new Vector2[indexCount];
                }
            }

            if (hasLinesSurface)
            {
                // Floor vertices sit at each point in local space. The ceiling vertex is raised by
                // the wall height along local up. Normals face up and down respectively, and UVs
                // are zero.
                float wallHeight = m_manipulator.WallsHeight;
                int verticesDataCount = verticesData.Count;
                for (int i = 0; i < indexCount; ++i)
                {
                    ControlPoint cp = m_controlPoints[i];
                    Vector3 wp = m_transform.InverseTransformPoint(cp.WorldPosition);
                    wholeVertices[verticesDataCount + i] = wp;
                    wholeNormals[verticesDataCount + i] = Vector3.up;
                    wholeUv[verticesDataCount + i] = Vector2.zero;

                    wholeVertices[verticesDataCount + indexCount + i] = wp + wallHeight * Vector3.up;
                    wholeNormals[verticesDataCount + indexCount + i] = Vector3.down;
                    wholeUv[verticesDataCount + indexCount + i] = Vector2.zero;

                    linesVertices[i] = wp;
                    linesNormals[i] = Vector3.up;
                    linesUv[i] = Vector2.zero;
                }
            }

            if (hasLinesSurface)
            {
                // Four submeshes when the horizontal faces exist, matching the four materials;
                // only the two wall submeshes otherwise.
                m_mesh.subMeshCount = 4;
            }
            else
            {
                m_mesh.subMeshCount = 2;
            }
            m_mesh.vertices = wholeVertices;
            m_mesh.normals = wholeNormals;
            m_mesh.uv = wholeUv;
            m_mesh.SetTriangles(wallTriangles.ToArray(), 0);
            m_mesh.SetTriangles(transparentTriangles.ToArray(), 1);

            if (hasLinesSurface)
            {
                // Fill lines surface
                m_lineSurfaceMesh.vertices = linesVertices;
                m_lineSurfaceMesh.normals = linesNormals;
                m_lineSurfaceMesh.uv = linesUv;
                // The line surface uses the triangulator's indexes as they are, because its
                // vertices are exactly the n points.
                m_lineSurfaceMesh.triangles = lineTriangles.ToArray();
                m_lineSurfaceMesh.RecalculateBounds();

                // Top face is already generated
                // Generate bottom face
                List<int> reversedTriangles = new List<int>(lineTriangles);
                lineTriangles.Reverse();
                int lineIndexOffset = verticesData.Count;
                for (int i = 0; i < lineTriangles.Count; ++i)
                {
                    // The reversed-winding list is shifted to the floor-level vertices and becomes
                    // submesh 2. The original-winding copy is shifted to the ceiling vertices and
                    // becomes submesh 3.
                    lineTriangles[i] += lineIndexOffset;
                }
                m_mesh.SetTriangles(lineTriangles.ToArray(), 2);

                // Generate top face
                lineIndexOffset += indexCount;
                for (int i = 0; i < reversedTriangles.Count; ++i)
                {
                    reversedTriangles[i] += lineIndexOffset;
                }
                m_mesh.SetTriangles(reversedTriangles.ToArray(), 3);
            }

            // Bounds must be recalculated before the collider takes the mesh.
            m_mesh.RecalculateBounds();

            // reflect newly calculated AABB to allow culling process
            m_meshCollider.SetMesh(m_mesh);
            if (SnapManager.GetInstance() != null) SnapManager.GetInstance().InvalidateMeshColliderData(m_meshCollider);
        }

        /// <summary>
        /// The polyline is built in local space from every point, and the closed flag tells the
        /// renderer whether to join the last point to the first. An empty outline passes null.
        /// </summary>
        void UpdateLineMesh()
        {
            if (m_controlPoints == null || m_controlPoints.Count == 0)
            {
                m_lineRenderer.UpdateMesh(null, m_isClosed);
            }
            else
            {
                List<Vector3> vertices = new List<Vector3>(m_controlPoints.Count);
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    vertices.Add(m_transform.InverseTransformPoint(m_controlPoints[i].WorldPosition));
                }
                m_lineRenderer.UpdateMesh(vertices, m_isClosed);
            }
        }

        /// <summary>
        /// Sizes each point so it covers pixelRadius pixels at its distance from the given camera.
        /// </summary>
        public void UpdateRadius(float pixelRadius, Camera camera)
        {
            for (int i = 0; i < m_controlPoints.Count; ++i)
            {
                ControlPoint cp = m_controlPoints[i];
                cp.Radius = MiscUtils.GetWorldSizeFromPixelSizeAtPoint(cp.WorldPosition, pixelRadius, camera);
            }

            for (int i = 0; i < m_controlEdges.Count; ++i)
            {
                ControlEdge ce = m_controlEdges[i];
                // An edge takes the average of its endpoint radii, so radii of 0.02 and 0.04 give
                // 0.03.
                ce.Radius = 0.5f * (ce.Start.Radius + ce.End.Radius);
            }
        }

        #endregion Mesh

        #region Destroy

        /////////////////////////////////////////////////
        // Destroy
        /////////////////////////////////////////////////

        protected override void OnSelect()
        {

        }

        public override void Destroy()
        {
            if (m_controlWalls != null && m_controlWalls.Count > 0)
            {
                // Walls are destroyed first, then edges, then points. Each point is detached from
                // this listener before it is destroyed.
                for (int i = 0; i < m_controlWalls.Count; ++i)
                {
                    m_controlWalls[i].Destroy();
                }
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    m_controlEdges[i].Destroy();
                }
                for (int i = 0; i < m_controlPoints.Count; ++i)
                {
                    ControlPoint cp = m_controlPoints[i];
                    cp.ManipulatorController.RemoveListener(this);
                    cp.Destroy();
                }
            }

            // Destroying the root GameObject also removes the "line" and "lineSurface" children
            // created in InitializeRendering.
            GameObject.Destroy(m_transform.gameObject);
        }

        #endregion Destroy

        #region Events

        /////////////////////////////////////////////////
        // Events
        /////////////////////////////////////////////////

        public void OnChange(Manipulator manipulator, ManipulatorController controller)
        {
            // Called by the controller of each point this outline listens to. The outline rebuilds
            // before the outer listener sees the change, so that listener reads up-to-date
            // geometry.
            UpdateTransform();
            UpdateMesh();

            if (m_manipulatorControllerListener != null) m_manipulatorControllerListener.OnChange(manipulator, controller);
        }

        #endregion Events

        public void SetWallsRimParameters(float intensity, float coefficient)
        {
            // Only the two original wall materials are updated; faded materials created by Fade
            // are not.
            m_singleSidedWallMaterial.SetFloat("_RimIntensity", intensity);
            m_singleSidedWallMaterial.SetFloat("_RimCoeff", coefficient);
            m_doubleSidedWallMaterial.SetFloat("_RimIntensity", intensity);
            m_doubleSidedWallMaterial.SetFloat("_RimCoeff", coefficient);
        }

        public void ToggleMeasures(bool showText, bool enabledEditPopup = false)
        {
            if (m_controlEdges != null && m_controlEdges.Count > 0)
            {
                for (int i = 0; i < m_controlEdges.Count; ++i)
                {
                    m_controlEdges[i].ToggleMeasure(showText, enabledEditPopup);
                }
            }
            // The state is recorded after the edges are toggled, so edges created later follow it.
            m_showEdgeMeasures = showText;
        }

        public void SetTexture(Texture2D texture)
        {
            if (m_doubleSidedWallMaterial != null)
            {
                // The same texture goes on both faces of the double-sided material and on the
                // single-sided material.
                m_doubleSidedWallMaterial.SetTexture("_FrontTex", texture);
                m_doubleSidedWallMaterial.SetTexture("BackTex", texture);
            }
            if (m_singleSidedWallMaterial != null)
            {
                m_singleSidedWallMaterial.SetTexture("_MainTex", texture);
            }
        }

        public bool FindOverlappingPoint(int selectedPointIndex, Vector3 currentPos)
        {
            for (int i = 0; i < m_controlPoints.Count; i++)
            {
                // Unity's Vector3 equality treats vectors closer than about 1e-5 as equal. The
                // point at selectedPointIndex is skipped, so passing -1 checks every point.
                if (i != selectedPointIndex && m_controlPoints[i].WorldPosition == currentPos)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
