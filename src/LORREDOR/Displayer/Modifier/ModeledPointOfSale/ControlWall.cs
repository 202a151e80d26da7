/*
 * Models one vertical wall of an outline as a rectangle standing on a control edge, as tall as the
 * outline's wall height, and produces its render mesh and its HUD outline lines. UpdateTransform
 * derives the wall frame (plane, center, extents and the local/world matrices) from the edge end
 * points. The opening methods then project each attached node's bounds into that frame as
 * rectangular holes, and GenerateMesh triangulates the outer rectangle minus the accepted holes
 * into lists supplied by the caller. Openings and inner line renderers are kept in two parallel
 * lists indexed alike, while m_innersIndices holds only the holes that passed validation, in the
 * same order. A degenerate edge or a zero height invalidates the wall, and the mesh, line and ray
 * methods then return without effect until UpdateTransform succeeds again.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;
using LORREDOR.Utils.Meshes;
using Plane3 = LORREDOR.Utils.MathUtils.Plane3;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{

    public class ControlWall : ControlShape
    {

        #region constants

        /// <summary>
        /// Public and static, so every wall shares these values; new line renderers start with the
        /// edited color and width.
        /// </summary>
        public static Color selectedWallLineColor = new Color(
            0.2f, 1f, 0f);

        public static Color editedWallLineColor = new Color(0f, 0.5f, 1f);

        public static float selectedWallLinePixelWidth = 2f;
        public static float editedWallLinePixelWidth = 1f;

        #endregion constants

        /// <summary>
        /// Pairs an opening's line renderer with whether its hole passed validation in
        /// UpdateOpeningsData. Clearing IsValid also disables the renderer, but setting it true
        /// leaves enabling to the caller, which checks m_showLines first.
        /// </summary>
        class InnerLine
        {
            private HUDLineRenderer m_renderer;
            private bool m_isValid;

            public HUDLineRenderer Renderer
            {
                get { return m_renderer; }
            }

            public bool IsValid
            {
                get { return m_isValid; }
                set
                {
                    m_isValid = value;
                    if (!IsValid && m_renderer.IsEnabled)
                    {
                        m_renderer.IsEnabled = false;
                    }
                }
            }

            public InnerLine(HUDLineRenderer renderer)
            {
                m_renderer = renderer;
                m_isValid = false;
            }
        }

        #region OpeningInterInfo

        /// <summary>
        /// Collects at most two intersections of one opening with the wall segment. Each Add stores
        /// an end point of the opening segment and a parameter along the wall segment, and a third
        /// Add is logged and dropped. openingIndex keeps the value from the latest Add, and -1
        /// means none has been recorded.
        /// </summary>
        class OpeningInterInfo
        {

            public int openingIndex;
            public int interCount;
            public Vector2[] interOpeningSegmentEndPoints;
            public float[] interWallSegmentParams;

            public OpeningInterInfo()
            {
                openingIndex = -1;
                interCount = 0;
                interOpeningSegmentEndPoints = new Vector2[2];
                interWallSegmentParams = new float[2];
            }

            public void Add(
                int openingIndex,
                Vector2 interOpeningSegmentEndPoint,
                float interWallSegmentParam)
            {
                if (interCount == 2)
                {
                    Logger.LogError("Too many openings intersections\n");
                    return;
                }

                this.openingIndex = openingIndex;
                interOpeningSegmentEndPoints[interCount] =
                    interOpeningSegmentEndPoint;
                interWallSegmentParams[interCount] =
                    interWallSegmentParam;
                interCount++;
            }
        }

        #endregion OpeningInterInfo


        #region member data

        private ControlOutline m_controlOutline;
        private ControlEdge m_controlEdge;

        /// <summary>
        /// Wall frame, filled by UpdateTransform. m_right runs from the edge start to its end, and
        /// m_up is the outline's up. The local matrix maps (x, y, 0) in wall units, centered on
        /// m_center, to world space. m_extents holds the half-length and half-height.
        /// </summary>
        private Plane3 m_plane;
        private Vector3 m_center;
        private Vector2 m_extents;
        private Vector3 m_right;
        private Vector3 m_up;
        private Matrix4x4 m_worldToLocalMatrix;
        private Matrix4x4 m_localToWorldMatrix;

        /// <summary>
        /// Applied to texture coordinates in GenerateMesh; the default offset of zero and scale of
        /// one map the wall onto the full 0..1 range.
        /// </summary>
        private Vector2 m_uvOffset;
        private Vector2 m_uvScale;

        /// <summary>
        /// 2D polygon in wall-local coordinates. Points 0-3 are the outer rectangle, followed by
        /// four points per accepted hole, and m_outerIndices and each list in m_innersIndices index
        /// into m_points. All three lists stay null until the first AddOpening.
        /// </summary>
        private List<Vector2> m_points;
        private List<int> m_outerIndices;
        private List<List<int>> m_innersIndices;

        private TriangulatorEC m_triangulator;
        /// <summary>
        /// m_controlOpenings and m_innerLines are parallel: index i in one refers to the same
        /// opening in the other, so additions and removals must touch both at the same index.
        /// </summary>
        private List<ControlOpening> m_controlOpenings;
        private bool m_showLines;
        private HUDLineRenderer m_outerLineRenderer;
        private List<InnerLine> m_innerLines;
        private bool m_linesOverlay;
        private bool m_isVisible;
        private bool m_isValid;

        #endregion member data


        #region properties

        public Vector3 Center
        {
            get { return m_center; }
        }

        public Vector2 Extents
        {
            get { return m_extents; }
        }

        public Plane3 Plane
        {
            get { return m_plane; }
        }

        public ControlEdge ControlEdge
        {
            get { return m_controlEdge; }
        }

        public ControlOutline ControlOutline
        {
            get { return m_controlOutline; }
        }

        public List<ControlOpening> ControlOpenings
        {
            get { return m_controlOpenings; }
        }
        public bool HasOpenings
        {
            get { return m_controlOpenings != null && m_controlOpenings.Count > 0; }
        }

        public Matrix4x4 WorldToLocalMatrix
        {
            get { return m_worldToLocalMatrix; }
        }

        public Matrix4x4 LocalToWorldMatrix
        {
            get { return m_localToWorldMatrix; }
        }

        public bool AreLinesVisible
        {
            get { return m_showLines; }
        }
        /// <summary>
        /// Read from the outer renderer only. The three-argument ShowLines gives all renderers the
        /// same style, so in practice this value matches the inner lines too.
        /// </summary>
        public Color LinesColor
        {
            get { return m_outerLineRenderer.Color; }
        }

        public float LinesPixelWidth
        {
            get { return m_outerLineRenderer.PixelWidth; }
        }

        /// <summary>
        /// Setting false is ignored while the wall has openings, so such a wall stays visible;
        /// setting true always applies. The outer line is shown only when lines are also switched
        /// on.
        /// </summary>
        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (value ||
                    m_controlOpenings == null || m_controlOpenings.Count == 0)
                {
                    m_isVisible = value;
                    if (m_outerLineRenderer != null)
                    {
                        m_outerLineRenderer.IsEnabled = value && m_showLines;
                    }
                }
            }
        }

        public Vector2 UvOffset
        {
            get { return m_uvOffset; }
        }

        public Vector2 UvScale
        {
            get { return m_uvScale; }
        }

        #endregion properties


        public void SetUv(Vector2 offset, Vector2 scale)
        {
            m_uvOffset = offset;
            m_uvScale = scale;
        }

        /// <summary>
        /// Inner lines are touched only if their hole is valid and the wall is visible. Invalid
        /// ones were already disabled through InnerLine.IsValid, and on a hidden wall the inner
        /// renderers keep their previous state.
        /// </summary>
        public void ShowLines(bool showLines)
        {
            m_showLines = showLines;
            m_outerLineRenderer.IsEnabled = m_showLines && m_isVisible;

            if (m_innerLines != null && m_innerLines.Count > 0)
            {
                for (int i = 0; i < m_innerLines.Count; i++)
                {
                    InnerLine innerLine = m_innerLines[i];
                    if (innerLine.IsValid && m_isVisible)
                    {
                        innerLine.Renderer.IsEnabled = m_showLines;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the color and width to every inner renderer, valid or not, so a hole that
        /// becomes valid later already has the current style. It then hands visibility to the
        /// single-argument overload.
        /// </summary>
        public void ShowLines(bool showLines, Color lineColor, float linePixelWidth)
        {
            m_outerLineRenderer.Color = lineColor;
            m_outerLineRenderer.PixelWidth = linePixelWidth;

            if (m_innerLines != null && m_innerLines.Count > 0)
            {
                for (int i = 0; i < m_innerLines.Count; i++)
                {
                    InnerLine innerLine = m_innerLines[i];
                    innerLine.Renderer.Color = lineColor;
                    innerLine.Renderer.PixelWidth = linePixelWidth;
                }
            }

            ShowLines(showLines);
        }

        /// <summary>
        /// Forwards the overlay flag to every existing line renderer. Renderers created later by
        /// AddOpening do not receive it until this property is set again.
        /// </summary>
        public bool LinesOverlay
        {
            get { return m_linesOverlay; }
            set
            {
                m_linesOverlay = value;
                m_outerLineRenderer.Overlay = m_linesOverlay;

                if (m_innerLines != null && m_innerLines.Count > 0)
                {
                    for (int i = 0; i < m_innerLines.Count; i++)
                    {
                        m_innerLines[i].Renderer.Overlay = m_linesOverlay;
                    }
                }
            }
        }

        #region construction - destruction

        /// <summary>
        /// Only stores references and creates the outer line renderer. The frame, extents and plane
        /// stay at their defaults (the plane is null) until UpdateTransform runs, so that call must
        /// come before any mesh, line or ray method is used.
        /// </summary>
        public ControlWall(ControlOutline outline, ControlEdge edge)
        {
            m_controlOutline = outline;
            m_controlEdge = edge;
            m_points = null;
            m_outerIndices = null;
            m_innersIndices = null;
            m_triangulator = new TriangulatorEC();
            m_controlOpenings = null;
            m_showLines = false;
            m_isVisible = true;
            m_isValid = true;
            m_uvOffset = Vector2.zero;
            m_uvScale = Vector2.one;

            InitializeRendering();
        }

        /// <summary>
        /// Each line object is parented to the outline's transform with an identity local pose.
        /// Line points must therefore be given in outline-local space, which is why UpdateLineMesh
        /// converts world points with InverseTransformPoint.
        /// </summary>
        private HUDLineRenderer CreateLineRenderer()
        {
            GameObject go = new GameObject("line");
            Transform goTransform = go.transform;
            goTransform.parent = m_controlOutline.Transform;
            goTransform.localPosition = Vector3.zero;
            goTransform.localRotation = Quaternion.identity;
            HUDLineRenderer lineRenderer = go.AddComponent<HUDLineRenderer>();
            lineRenderer.Color = editedWallLineColor;
            lineRenderer.PixelWidth = editedWallLinePixelWidth;
            return lineRenderer;
        }

        /// <summary>
        /// The outer line starts disabled; ShowLines or IsVisible enables it once lines are shown
        /// and the wall is visible.
        /// </summary>
        private void InitializeRendering()
        {
            m_outerLineRenderer = CreateLineRenderer();
            m_outerLineRenderer.name = "wallOutlineLine";
            m_outerLineRenderer.IsEnabled = false;

            m_innerLines = new List<InnerLine>();
            m_linesOverlay = false;
        }

        #endregion construction - destruction



        /// <summary>
        /// Rebuilds the line meshes in outline-local space. It returns without change while the
        /// wall is invalid or hidden, so the renderers keep their last geometry.
        /// </summary>
        public void UpdateLineMesh()
        {
            if (!m_isValid || !m_isVisible)
            {
                return;
            }

            if (m_controlOpenings == null || m_controlOpenings.Count == 0)
            {
                // Without openings, the outline is the wall rectangle built directly from the
                // frame, with corners bottom-left, bottom-right, top-right, top-left. For example,
                // center (2,1,0), extents (2,1), right along x and up along y give world points
                // (0,0,0), (4,0,0), (4,2,0) and (0,2,0) before conversion.
                Vector3 p0 = m_center - m_extents.x * m_right - m_extents.y * m_up;
                Vector3 p1 = m_center + m_extents.x * m_right - m_extents.y * m_up;
                Vector3 p2 = m_center + m_extents.x * m_right + m_extents.y * m_up;
                Vector3 p3 = m_center - m_extents.x * m_right + m_extents.y * m_up;
                List<Vector3> linePoints = new List<Vector3>
                {	
                    //Wall local to wall update point
                    m_controlOutline.Transform.InverseTransformPoint(p0),
                    m_controlOutline.Transform.InverseTransformPoint(p1),
                    m_controlOutline.Transform.InverseTransformPoint(p2),
                    m_controlOutline.Transform.InverseTransformPoint(p3)
                };
                m_outerLineRenderer.UpdateMesh(linePoints, true);
                return;
            }


            // With openings, the outer points come from m_points through m_outerIndices and are
            // mapped from wall-local to world space, then to outline-local space.
            Transform transform = m_controlOutline.Transform;

            List<Vector3> lineUpdatePoints = new List<Vector3>(m_outerIndices.Count);
            for (int i = 0; i < m_outerIndices.Count; i++)
            {
                Vector2 p = m_points[m_outerIndices[i]];
                lineUpdatePoints.Add(
                    transform.InverseTransformPoint(
                        m_localToWorldMatrix.MultiplyPoint(new Vector3(p.x, p.y, 0f))));
            }
            m_outerLineRenderer.UpdateMesh(lineUpdatePoints, true);


            // m_innersIndices has entries only for valid holes, in opening order, so a separate
            // counter advances on each valid inner line to find its index list. For example, with
            // openings 0 and 2 valid and opening 1 invalid, opening 2 uses m_innersIndices[1].
            int curInnerLineIndex = -1;

            for (int i = 0; i < m_innerLines.Count; i++)
            {
                InnerLine innerLine = m_innerLines[i];

                if (innerLine.IsValid)
                {
                    curInnerLineIndex++;

                    List<int> innerIndices = m_innersIndices[curInnerLineIndex];

                    lineUpdatePoints.Clear();
                    for (int j = 0; j < innerIndices.Count; j++)
                    {
                        Vector2 p = m_points[innerIndices[j]];
                        lineUpdatePoints.Add(
                            transform.InverseTransformPoint(
                                m_localToWorldMatrix.MultiplyPoint(new Vector3(p.x, p.y, 0f))));
                    }

                    innerLine.Renderer.UpdateMesh(lineUpdatePoints, true);
                }
            }
        }

        public void UpdateMesh()
        {
            UpdateLineMesh();
        }

        /// <summary>
        /// Appends this wall's geometry to lists shared with other walls. The indices written to
        /// triangles are offset by the vertex count at entry, so they address this wall's own
        /// vertices. Nothing is appended while the wall is hidden or invalid, and the method ends
        /// by refreshing the line meshes.
        /// </summary>
        public void GenerateMesh(
            List<int> triangles,
            List<Vector3> vertices,
            List<Vector3> normals,
            List<Vector2> uvs)
        {
            if (!m_isVisible || !m_isValid)
            {
                return;
            }

            if (m_controlOpenings == null || m_controlOpenings.Count == 0)
            {
                // Without openings, the quad is built from the edge end points raised by
                // WallsHeight along world up: vertex 0 is start bottom, 1 start top, 2 end bottom
                // and 3 end top, all in outline-local space.
                Vector3 startWorldPosition = m_controlEdge.Start.WorldPosition;
                Vector3 endWorldPosition = m_controlEdge.End.WorldPosition;

                Vector3 v1 = m_controlOutline.Transform.InverseTransformPoint(startWorldPosition);
                Vector3 v3 = m_controlOutline.Transform.InverseTransformPoint(endWorldPosition);

                int startIndex = vertices.Count;

                vertices.Add(v1);
                vertices.Add(
                    v1 + m_controlOutline.Manipulator.WallsHeight * Vector3.up);
                vertices.Add(v3);
                vertices.Add(
                    v3 + m_controlOutline.Manipulator.WallsHeight * Vector3.up);


                Vector3 localNormal = m_controlOutline.Transform.InverseTransformDirection(m_plane.normal);
                normals.Add(localNormal);
                normals.Add(localNormal);
                normals.Add(localNormal);
                normals.Add(localNormal);

                // UVs span from the offset to offset + scale: u follows the edge from start to
                // end, and v follows the height.
                uvs.Add(m_uvOffset);
                uvs.Add(
                    m_uvOffset + new Vector2(0f, m_uvScale.y));
                uvs.Add(
                    m_uvOffset + new Vector2(m_uvScale.x, 0f));
                uvs.Add(m_uvOffset + m_uvScale);

                // The two triangles (0,3,1) and (0,2,3) cover the quad; their vertex order sets
                // which side faces front.
                triangles.Add(startIndex);
                triangles.Add(startIndex + 3);
                triangles.Add(startIndex + 1);

                triangles.Add(startIndex);
                triangles.Add(startIndex + 2);
                triangles.Add(startIndex + 3);

                UpdateMesh();
                return;
            }


            Transform transform = m_controlOutline.Transform;

            int vertexStartCount = vertices.Count;

            // With openings, every polygon point, hole corners included, becomes a vertex in
            // m_points order. The triangulator's indices into m_points therefore match vertex
            // offsets from vertexStartCount.
            for (int i = 0; i < m_points.Count; i++)
            {
                Vector2 p = m_points[i];
                vertices.Add(
                    transform.InverseTransformPoint(
                        m_localToWorldMatrix.MultiplyPoint(new Vector3(p.x, p.y, 0f))));
                Vector3 localNormal = m_controlOutline.Transform.InverseTransformDirection(m_plane.normal);
                normals.Add(localNormal);
                // Maps local x from -extents.x..extents.x to 0..1 before scaling. For extents.x 2,
                // x = -2 gives offset.x, x = 0 gives offset.x + 0.5 * scale.x, and x = 2 gives
                // offset.x + scale.x; v works the same way with the height.
                Vector2 uv = new Vector2(
                    m_uvOffset.x + m_uvScale.x * 0.5f * (p.x / m_extents.x + 1f),
                    m_uvOffset.y + m_uvScale.y * 0.5f * (p.y / m_extents.y + 1f));
                uvs.Add(uv);
            }

            // Triangulates the outer rectangle with the accepted holes cut out; the result indexes
            // m_points.
            List<int> siTriangulation = m_triangulator.Triangulate(m_points, m_outerIndices, m_innersIndices);

            for (int i = 0; i < siTriangulation.Count; i++)
            {
                triangles.Add(
                    siTriangulation[i] + vertexStartCount);
            }

            UpdateMesh();
        }

        /// <summary>
        /// Logs an error and returns null when the node or its asset transform is missing.
        /// Otherwise it lazily creates the polygon lists, adds a disabled inner line renderer and
        /// the opening at the same list index, and then rebuilds the polygon and the line meshes.
        /// The opening receives the world-to-local matrix that is current at this call.
        /// </summary>
        public ControlOpening AddOpening(
            Node node,
            System.Action<ControlOpening> onWallOpeningChangeCallback)
        {
            if (node == null || node.AssetTransform == null)
            {
                Logger.LogError("Unable to add opening as node or node asset transform is undefined\n");
                return null;
            }

            if (m_outerIndices == null)
            {
                m_outerIndices = new List<int>();
            }

            if (m_innersIndices == null)
            {
                m_innersIndices = new List<List<int>>();
            }

            if (m_controlOpenings == null)
            {
                m_controlOpenings = new List<ControlOpening>();
            }

            if (m_points == null)
            {
                m_points = new List<Vector2>();
            }

            // The name uses the count before adding, so names follow opening indices at creation
            // time; removals do not rename later renderers.
            HUDLineRenderer lineRenderer = CreateLineRenderer();
            lineRenderer.name = "innerLine_" + m_innerLines.Count;
            lineRenderer.IsEnabled = false;
            m_innerLines.Add(new InnerLine(lineRenderer));

            ControlOpening opening = new ControlOpening(this, node, m_worldToLocalMatrix, onWallOpeningChangeCallback);
            m_controlOpenings.Add(opening);

            UpdateOpening(node);
            UpdateMesh();

            return opening;
        }

        /// <summary>
        /// Compares references; returns -1 when the list is null, empty or lacks the opening.
        /// </summary>
        int FindOpeningIndex(ControlOpening opening)
        {
            if (m_controlOpenings != null && m_controlOpenings.Count > 0)
            {
                for (int i = 0; i < m_controlOpenings.Count; i++)
                {
                    if (m_controlOpenings[i] == opening)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first opening whose attached node is the given node, or -1 if there is none.
        /// </summary>
        int FindOpeningIndex(Node node)
        {
            if (m_controlOpenings != null)
            {
                for (int i = 0; i < m_controlOpenings.Count; i++)
                {
                    if (m_controlOpenings[i].AttachedNode == node)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Logs an error and returns null when no opening is attached to the node.
        /// </summary>
        public ControlOpening GetOpening(Node attachedNode)
        {
            int index = FindOpeningIndex(attachedNode);
            if (index >= 0)
            {
                return m_controlOpenings[index];
            }
            Logger.LogError("Unable to find opening with attached node : " + attachedNode.m_id + "\n");
            return null;
        }

        /// <summary>
        /// Does nothing for an opening that is not in the list. The opening is destroyed before its
        /// index lookup, which compares references only. The inner line at the same index is
        /// destroyed and removed so both lists stay parallel, and then the holes and line meshes
        /// are rebuilt.
        /// </summary>
        public void RemoveOpening(ControlOpening opening)
        {
            if (m_controlOpenings.Contains(opening))
            {
                opening.Destroy();
                int index = FindOpeningIndex(opening);
                m_controlOpenings.RemoveAt(index);
                MonoBehaviour.Destroy(m_innerLines[index].Renderer.gameObject);
                m_innerLines.RemoveAt(index);
                UpdateOpeningsData();
                UpdateMesh();
            }
        }

        public void RemoveOpening(Node attachedNode)
        {
            int index = FindOpeningIndex(attachedNode);
            if (index >= 0)
            {
                RemoveOpening(m_controlOpenings[index]);
            }
            else
            {
                Logger.LogError("Unable to find opening with attached node : " + attachedNode.m_id + "\n");
            }
        }

        /// <summary>
        /// Refreshes one opening's node position, then rebuilds every hole, because each hole's
        /// validity depends on overlap with the others. A node with no opening is only logged.
        /// </summary>
        public void UpdateOpening(Node node)
        {
            int index = FindOpeningIndex(node);
            if (index == -1)
            {
                Logger.Log("Unable to find node : " + node.m_id + " corresponding opening\n");
                return;
            }
            m_controlOpenings[index].RefreshNodePosition();

            UpdateOpeningsData();
        }

        /// <summary>
        /// Does nothing without openings; otherwise it refreshes all node positions before a single
        /// rebuild.
        /// </summary>
        public void UpdateOpenings()
        {
            if (m_controlOpenings != null && m_controlOpenings.Count > 0)
            {
                for (int i = 0; i < m_controlOpenings.Count; i++)
                {
                    m_controlOpenings[i].RefreshNodePosition();
                }
                UpdateOpeningsData();
            }
        }


        /// <summary>
        /// Marks the wall and all holes invalid, which disables each inner renderer; the outer
        /// renderer is not changed here.
        /// </summary>
        void Invalidate()
        {
            m_isValid = false;

            if (m_innerLines != null)
            {
                for (int i = 0; i < m_innerLines.Count; i++)
                {
                    m_innerLines[i].IsValid = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds m_points, m_outerIndices and m_innersIndices from scratch, using the lists
        /// created by AddOpening. It is skipped while the wall is invalid or hidden, which leaves
        /// the previous polygon in place.
        /// </summary>
        void UpdateOpeningsData()
        {
            if (!m_isValid || !m_isVisible)
            {
                return;
            }

            m_outerIndices.Clear();
            m_innersIndices.Clear();
            m_points.Clear();

            // Outer rectangle in wall-local units, counter-clockwise from bottom-left, stored as
            // points 0 to 3.
            Vector2[] p = new Vector2[]
            {
                new Vector2(-m_extents.x, -m_extents.y),
                new Vector2(m_extents.x, -m_extents.y),
                new Vector2(m_extents.x, m_extents.y),
                new Vector2(-m_extents.x, m_extents.y)
            };

            int curIndex = -1;
            for (int i = 0; i < 4; i++)
            {
                m_points.Add(p[i]);
                m_outerIndices.Add(++curIndex);
            }

            Vector2[][] holes = new Vector2[m_controlOpenings.Count][];

            for (int i = 0; i < m_controlOpenings.Count; i++)
            {
                ControlOpening opening = m_controlOpenings[i];

                //On recupere le pickable (mesh) pour s'assurer que les bounds sont a jour
                //Lorsque l'utilisateur change de scene, le moddeler est reset
                //Les anciennes sources etant toujours pickables (en etant indetruites), les bounds ne sont pas mis a jour
                //Ce qui pose pas mal de bugs
                if(ScreenshoterManager.GetInstance() != null)
		        {
                    Pickable pickable = opening.AttachedNode.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                    if (pickable != null)
                    {
                        pickable.RefreshBounds();
                    }
                }

                // The node center is moved along the wall normal by the plane distance and taken
                // into wall-local space. The node's x and y extents become the half-width and
                // half-height of the hole.
                Vector3 extents = opening.AttachedNode.GetExtents();
                Vector3 center = opening.AttachedNode.GetCenter();
                center -= m_plane.DistanceTo(center) * m_plane.normal;
                Vector3 lPoint = m_worldToLocalMatrix.MultiplyPoint(center);

                Vector2[] fourPoints = new Vector2[4];
                // Hole corners are stored top-left, top-right, bottom-right, bottom-left, the
                // opposite winding from the outer rectangle.
                fourPoints[3] = new Vector2(lPoint.x - extents.x, lPoint.y - extents.y);
                fourPoints[2] = new Vector2(lPoint.x + extents.x, lPoint.y - extents.y);
                fourPoints[1] = new Vector2(lPoint.x + extents.x, lPoint.y + extents.y);
                fourPoints[0] = new Vector2(lPoint.x - extents.x, lPoint.y + extents.y);

                holes[i] = fourPoints;
            }

            // A hole is accepted only if all four corners lie inside the outer rectangle and none
            // lies inside another hole. Each hole is tested against every other candidate,
            // accepted or not, so two overlapping openings can reject each other.
            for (int i = 0; i < m_controlOpenings.Count; i++)
            {
                Vector2[] hole = holes[i];

                bool valid = true;

                for (int j = 0; j < hole.Length; j++)
                {
                    Vector2 p2 = hole[j];

                    //1 opening doit se trouver entierement sur une surface
                    //si un point d'une opening est en dehors de la surface ou il est attache,
                    //desactiver la ligne indiquant l'opening projeter  sur cette surface
                    //et ne pas l'utiliser dans le mesh (on veut pouvoir voir a travers tout le mur)
                    //(ce qui n'est pas fait dans 3.x ou un point prive
                    //la surface ou est attache l'opening de cette opening et donc cree de mauvais effets)
                    if (!MathUtils.IsPoint2InsidePolygon2(p, p2))
                    {
                        valid = false;
                        break;
                    }

                    //Il faut egalement verifier qu'aucun autre opening ne s'intersecte avec
                    for (int k = 0; k < m_controlOpenings.Count; k++)
                    {
                        if (k == i)
                        {
                            //On ne teste pas l'opening courant avec lui meme
                            continue;
                        }

                        Vector2[] otherHole = holes[k];
                        if (MathUtils.IsPoint2InsidePolygon2(otherHole, p2))
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (!valid)
                    {
                        break;
                    }
                }

                if (valid)
                {
                    // Accepted hole corners take the next four indices after the points already
                    // added; for example, the first accepted hole uses 4 to 7 and the second 8 to
                    // 11.
                    m_points.AddRange(hole);
                    List<int> innerIndices = new List<int>();
                    for (int j = 0; j < 4; j++)
                    {
                        innerIndices.Add(++curIndex);
                    }
                    m_innersIndices.Add(innerIndices);

                    // The inner line shares the opening's index i; its renderer is enabled only
                    // when lines are shown.
                    InnerLine innerLine = m_innerLines[i];
                    innerLine.IsValid = true;
                    if (m_showLines)
                    {
                        innerLine.Renderer.IsEnabled = true;
                    }
                }
                else
                {
                    m_innerLines[i].IsValid = false;
                }
            }
        }

        /// <summary>
        /// Recomputes the wall frame from the edge end points and the outline's wall height.
        /// Validity is reset first, so a wall invalidated earlier recovers once its edge is long
        /// enough; a zero-length edge or a zero area invalidates it again. Openings are
        /// re-projected only when requested.
        /// </summary>
        public void UpdateTransform(bool updateOpenings)
        {
            m_isValid = true;

            Vector3 startWorldPosition = m_controlEdge.Start.WorldPosition;
            Vector3 endWorldPosition = m_controlEdge.End.WorldPosition;
            if ((endWorldPosition - startWorldPosition).sqrMagnitude <= Mathf.Epsilon)
            {
                Invalidate();
                return;
            }

            // Example: start (0,0,0), end (4,0,0) and height 2 give right (1,0,0) and extents
            // (2,1). With up (0,1,0), the normal is (0,0,1) and the center is (2,1,0).
            m_right = endWorldPosition - startWorldPosition;
            float magnitude = m_right.magnitude;
            m_right /= magnitude;
            m_up = m_controlOutline.Transform.up;

            m_extents.x = 0.5f * magnitude;
            m_extents.y = 0.5f * m_controlOutline.Manipulator.WallsHeight;
            if (m_extents.x * m_extents.y <= Mathf.Epsilon)
            {
                Invalidate();
                return;
            }

            Vector3 worldNormal = Vector3.Cross(m_right, m_up).normalized;

            // The plane is allocated once and then updated in place. Its constant is the dot
            // product of the normal with a point on the plane, here the edge start.
            if (m_plane == null)
            {
                m_plane = new Plane3(worldNormal, startWorldPosition);
            }
            else
            {
                m_plane.normal = worldNormal;
                m_plane.constant = Vector3.Dot(startWorldPosition, worldNormal);
            }

            // The center is the edge midpoint raised by half the height along world up.
            m_center = 0.5f * (startWorldPosition +
                endWorldPosition + m_controlOutline.Manipulator.WallsHeight * Vector3.up);

            // The columns are right, up, normal and center, so local (x, y, 0) maps to center + x
            // * right + y * up. The inverse gives the wall-local coordinates used for openings.
            m_localToWorldMatrix.SetColumn(0, new Vector4(m_right.x, m_right.y, m_right.z, 0f));
            m_localToWorldMatrix.SetColumn(1, new Vector4(m_up.x, m_up.y, m_up.z, 0f));
            m_localToWorldMatrix.SetColumn(2, new Vector4(worldNormal.x, worldNormal.y, worldNormal.z, 0f));
            m_localToWorldMatrix.SetColumn(3, new Vector4(m_center.x, m_center.y, m_center.z, 1f));
            m_worldToLocalMatrix = m_localToWorldMatrix.inverse;

            if (updateOpenings)
            {
                UpdateOpenings();
            }
        }

        #region ray intersection

        /// <summary>
        /// Hits the infinite wall plane and ignores the rectangle bounds. It returns false with
        /// inter at zero when the wall is invalid or hidden.
        /// </summary>
        public bool GetPlaneRayIntersection(Ray ray, out Vector3 inter)
        {
            inter = Vector3.zero;

            if (!m_isValid || !m_isVisible)
            {
                return false;
            }

            if (MathUtils.GetRay3Plane3Intersection(ray, m_plane, out inter))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like the plane test, but the hit must also lie within the rectangle: its offset from the
        /// center, projected on right and on up, must not exceed the extents. For example, with
        /// extents (2,1) a hit 2.5 along right is rejected.
        /// </summary>
        public bool GetRayIntersection(Ray ray, out Vector3 inter)
        {
            inter = Vector3.zero;

            if (!m_isValid || !m_isVisible)
            {
                return false;
            }

            if (MathUtils.GetRay3Plane3Intersection(ray, m_plane, out inter))
            {
                Vector3 localPoint = inter - m_center;
                if (Mathf.Abs(Vector3.Dot(localPoint, m_right)) <= m_extents.x &&
                    Mathf.Abs(Vector3.Dot(localPoint, m_up)) <= m_extents.y)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion ray intersection


        #region override functions

        /// <summary>
        /// Walls have no drag or selection behaviour of their own, so these overrides do nothing.
        /// </summary>
        public override void OnDragBegin()
        {
        }

        public override void OnDragEnd()
        {
        }

        public override void DragMove(Vector3 offset)
        {
        }

        protected override void OnSelect()
        {
        }

        /// <summary>
        /// Destroys the outer and inner line objects and every opening; the lists themselves are
        /// left as they are.
        /// </summary>
        public override void Destroy()
        {
            if (m_outerLineRenderer != null)
            {
                MonoBehaviour.Destroy(m_outerLineRenderer.gameObject);
            }

            if (m_innerLines != null && m_innerLines.Count > 0)
            {
                for (int i = 0; i < m_innerLines.Count; i++)
                {
                    MonoBehaviour.Destroy(m_innerLines[i].Renderer.gameObject);
                }
            }

            if (m_controlOpenings != null && m_controlOpenings.Count > 0)
            {
                for (int i = 0; i < m_controlOpenings.Count; i++)
                {
                    m_controlOpenings[i].Destroy();
                }
            }
        }

        #endregion override functions
    }
}
