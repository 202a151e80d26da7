/*
 * Keeps one shared instance that holds the displayer's rendering settings, swaps material shaders,
 * and draws queued line segments such as the ground grid. DrawLine adds LineInfo entries to a
 * normal queue or an overlay queue, and Update re-queues the grid every frame. The queues are
 * drawn in OnPostRender with GL immediate mode, or, when useDX11lines is set, LateUpdate turns
 * them into meshes through DX11GizmoLines. A line whose drawDuration stays positive after
 * subtracting the frame time goes back into its queue, so a zero-duration line shows for exactly
 * one draw. On the shader side, Awake builds a name map from m_hdShaders; TryReplaceHDShader uses
 * it to swap shaders and keeps the displaced ones for CleanUnusedShaders to destroy.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine.Rendering;


/// <summary>
/// Manage the scene rendering of the displayer, including the background and limits
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Managers/Graphics manager")]
public class GraphicsManager : MonoBehaviour
{
    // used parameters
    public Shader m_diffuseShader;
    public Shader m_diffuseBumpShader;
    public Shader m_transparentCutoutShader;
    public Shader m_transparentShader;
    public Shader m_pos2sidedWallShader;
    public Shader m_pos1sidedWallShader;
    public Shader m_silhouetteShader;
    public Shader m_diffuseColorOverlayShader;
    public Shader m_transparentCutoutColorOverlayShader;
    public Shader m_transparentColorOverlayShader;
    public Shader m_transparentAlphaPrePassShader;
    public Shader m_selfIllumShader;
    public Shader m_selfIllumOverlayShader;
    public Shader m_selfIllumDoubleSidedShader;
    public Shader m_selfIllumDoubleSidedTexturedOverlayShader;
    public Shader[] m_hdShaders;

    public Shader m_thickLineOverlayShader;
    public Shader m_thickLineShader;

    public Cubemap m_envDiffuseCubeMap;
    
    public TextAsset m_rulerLabelTextAsset;
    public Material m_rulerLabelTextMaterial;
    public float m_colorOverlayAlpha = 0.5f;
    
    /// <summary>
    /// RGB components are written on a 0-255 scale and divided by 255 to fit Color's 0-1 range, so
    /// 240 becomes about 0.94.
    /// </summary>
    public Color m_floorColor = new Color(240, 240, 240, 1) / 255;
    public Color m_skyColor = new Color(143, 199, 232, 1) / 255;
    public Color m_rulerLineColor = Color.cyan;
    /// <summary>
    /// Same hue as the ruler line, with alpha fixed at 0.25.
    /// </summary>
    public Color m_rulerMeasureDrawingColor = new Color(Color.cyan.r, Color.cyan.g, Color.cyan.b, 0.25f);
    /// <summary>
    /// Dividing by 255 scales the RGB components, so 175 becomes about 0.69.
    /// </summary>
    public Color m_rulerArrowColor = new Color(175, 46, 46) / 255;
    public Color m_rulerLabelColor = new Color(175, 46, 46) / 255;

    public Material m_loadingSpinIconBackgroundMaterial;
    public Material m_loadingSpinIconBlackSpinMaterial;
    public Material m_loadingSpinIconWhiteSpinMaterial;
    public GameObject m_loadingProgressIconPrefab;
    public float m_loadingSpinIconBackgroundPixelSize = 64;
    public float m_loadingSpinIconSpinPixelSize = 64;
    public float m_loadingSpinIconSpinRotationSpeed = 20;

    /// <summary>
    /// The grid spans from -m_gridCellsCount to +m_gridCellsCount cells on both axes, so the
    /// defaults give 21 lines per axis, 10 units out from the origin.
    /// </summary>
    public float m_gridCellsSize = 1;
    public int m_gridCellsCount = 10;
    public Color m_gridColor = Color.gray;
    public Color m_gridCenterColor = Color.black;
    public Color m_zoneEditColor = Color.black;
    public Color m_zoneSnapAlignmentRulersColor = Color.gray;

    // debug parameters
    private Material m_lineMaterial;
    private Material m_lineOverlayMaterial;

    private bool m_showGrid = true;
    private bool m_showBackground = true;

    /// <summary>
    /// LineInfo is a class, so subtracting from drawDuration on a dequeued instance persists when
    /// that same instance is enqueued again.
    /// </summary>
    public class LineInfo
    {
        public LineInfo(Vector3 start, Vector3 end, Color color, float drawDuration)
        {
            this.start = start;
            this.end = end;
            this.color = color;
            this.drawDuration = drawDuration;
        }

        public Vector3 start;
        public Vector3 end;
        public Color color;
        public float drawDuration;
    }

    /// <summary>
    /// Filled by DrawLine and emptied each frame by OnPostRender or DX11GizmoLines.Update; an entry
    /// survives a frame only while its drawDuration stays positive.
    /// </summary>
    private Queue<LineInfo> m_linesToDraw;
    private Queue<LineInfo> m_linesOverlayToDraw;

    /// <summary>
    /// Keyed by shader name, so Dictionary.Add in InitHDShaders throws if two entries of
    /// m_hdShaders share a name.
    /// </summary>
    private Dictionary<string, Shader> m_hdShadersMap;
    /// <summary>
    /// Shaders displaced by TryReplaceHDShader, kept until CleanUnusedShaders destroys them.
    /// </summary>
    private List<Shader> m_unusedShaders;
    
    public void Awake()
    {
        // A second instance removes only its own component and returns before creating queues, so
        // the first instance stays the one GetInstance returns.
        if (m_instance != null)
        {
            Logger.LogError("Graphics manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;

        Logger.Log("Graphics manager initialized\n", Logger.DebugMask.GRAPHICS);

        m_lineMaterial              = (Material)Resources.Load("Materials/Line");
        m_lineOverlayMaterial       = (Material)Resources.Load("Materials/Line overlay");

        m_linesToDraw               = new Queue<LineInfo>();
        m_linesOverlayToDraw        = new Queue<LineInfo>();
        
        // Runs last, after the queues exist; a null m_hdShaders leaves the map null, and
        // TryReplaceHDShader then always returns false.
        InitHDShaders();
    }

    private static GraphicsManager m_instance;

    public static GraphicsManager GetInstance()
    {
        return m_instance;
    }

    private INetwork _network;
    private IApplicationFocusController _applicationFocusController;

    /// <summary>
    /// Called by Zenject injection. DrawLine reads _applicationFocusController, so lines can only
    /// be queued after this has run.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(INetwork network, IApplicationFocusController applicationFocusController)
    {
        _network = network;
        _applicationFocusController = applicationFocusController;
    }

    public bool ShowGrid
    {
        get { return m_showGrid; }
        set
        {
            m_showGrid = value;
            if (!m_showGrid)
            {
                // Clears the entire non-overlay queue, so lines queued by other callers with a
                // long drawDuration are dropped along with the grid; the overlay queue is
                // untouched.
                m_linesToDraw.Clear();
            }
        }
    }

    public bool ShowBackground
    {
        get { return m_showBackground; }
        set
        {
            // The early return skips the camera and floor updates when the value does not change.
            if (m_showBackground == value) return;
            
            m_showBackground = value;
            // With the background hidden, the camera clears to the floor colour with alpha 0
            // instead of the sky colour.
            var backgroundColor = m_showBackground ? m_skyColor : new Color(m_floorColor.r, m_floorColor.g, m_floorColor.b, 0);
            CameraController.Main.Camera.backgroundColor = backgroundColor;

            var floor = FloorItem.Instance;
            if (floor != null)
            {
                floor.Show = m_showBackground;
            }
            else
            {
                Logger.LogError("Unable to find floor item!\n");
            }
        }
    }

    
    /// <summary>
    /// Looks up the material's current shader name in the HD map and returns true whenever a
    /// mapping exists, even if no swap was needed. It returns false when the map was never built or
    /// the name is absent.
    /// </summary>
    public bool TryReplaceHDShader(Material material)
    {
        var oldShader = material.shader;
        if (m_hdShadersMap != null)
        {
            var shader = material.shader;
            if (!m_hdShadersMap.TryGetValue(oldShader.name, out shader))
            {
                return false;
            }

            // After a swap, the material's shader name is the HD shader's own name, which maps to
            // itself, so a second call finds the same shader and adds nothing to m_unusedShaders.
            if(material.shader != shader)
            {
                if (m_unusedShaders == null) m_unusedShaders = new List<Shader>();
                m_unusedShaders.Add(material.shader);

                material.shader = shader;
            }
            
            return true;
        }

        return false;
    }
    
    private void InitHDShaders()
    {
        if (m_hdShaders != null)
        {
            m_hdShadersMap = new Dictionary<string, Shader>();
            for (var i = 0; i < m_hdShaders.Length; i++)
            {
                var shader = m_hdShaders[i];
                m_hdShadersMap.Add(shader.name, shader);
            }
        }
    }

    /// <summary>
    /// Maps legacy shader names to the serialized replacement shaders, checking forceCutout before
    /// any name. Most branches also bind m_envDiffuseCubeMap to _Cube.
    /// </summary>
    public void SetLegacyLDShader(Material material, string shaderName, bool forceCutout)
    {
        if (material == null) return;

        // Returns with the material left unchanged when it carries the error shader name.
        if (shaderName == "Hidden/InternalErrorShader")
        {
            Debug.LogError("Error with shader name = " + shaderName);
            return;
        }

        if (forceCutout)
        {
            material.shader = m_transparentCutoutShader;
            material.SetTexture("_Cube", m_envDiffuseCubeMap);
        }
        else if (shaderName == "Legacy Shaders/Diffuse" || shaderName == "Diffuse")
        {
            material.shader = m_diffuseShader;
            material.SetTexture("_Cube", m_envDiffuseCubeMap);
        }
        else if (shaderName == "Legacy Shaders/Transparent/Diffuse" || shaderName == "Transparent/Diffuse")
        {
            // During an ArCameraHalo screenshot job, transparent materials get the alpha pre-pass
            // variant instead of the plain transparent shader.
            if (ScreenshoterManager.GetInstance() != null
                && ScreenshoterManager.GetInstance().JobType == JobType.ArCameraHalo)
            {
                material.shader = m_transparentAlphaPrePassShader;
            }
            else
            {
                material.shader = m_transparentShader;
            }

            material.SetTexture("_Cube", m_envDiffuseCubeMap);
        }
        else if (shaderName == "Legacy Shaders/Transparent/Cutout/Diffuse" ||
                 shaderName == "Transparent/Cutout/Diffuse")
        {
            material.shader = m_transparentCutoutShader;
            material.SetTexture("_Cube", m_envDiffuseCubeMap);
        }
        else if (shaderName == "Legacy Shaders/Bumped Diffuse" || shaderName == "Transparent/Bumped Diffuse")
        {
            material.shader = m_diffuseBumpShader;
            material.SetTexture("_Cube", m_envDiffuseCubeMap);
        }
        else if (shaderName == "Standard"
                 || shaderName == "Standard (Specular setup)"
                 || shaderName == "Standard (Depth)")
        {
            // forceCutout is always false here, because a true value is caught by the first
            // branch.
            StandardMaterialUtils.SetStandardShader(material, forceCutout, shaderName);
        }
        else
        {
            // An empty name is only logged; execution continues to the Shader.Find lookup.
            if (string.IsNullOrEmpty(shaderName))
            {
                Debug.LogError("no shader name on " + material.name);
            }

            var shader = Shader.Find(shaderName);
            if (shader == null)
            {
                Debug.LogError("unknown shader on material: " + material.name + ", shader name: " + shaderName);

                // Any name Shader.Find cannot resolve falls back to the plain diffuse shader with
                // the environment cubemap.
                material.shader = m_diffuseShader;
                material.SetTexture("_Cube", GetInstance().m_envDiffuseCubeMap);

                return;
            }

            material.shader = shader;

            // Fills _Cube only when the found shader exposes it and it is still unset, so an
            // existing cubemap is kept.
            if (material.HasProperty("_Cube") && material.GetTexture("_Cube") == null)
            {
                material.SetTexture("_Cube", GetInstance().m_envDiffuseCubeMap);
            }
        }
    }
    
    /// <summary>
    /// DestroyImmediate with allowDestroyingAssets set to true also destroys shader assets. The
    /// list is then cleared so it holds no destroyed references.
    /// </summary>
    public void CleanUnusedShaders()
    {
        if (m_unusedShaders != null && m_unusedShaders.Count > 0)
        {
            for (int i = 0; i < m_unusedShaders.Count; i++)
            {
                DestroyImmediate(m_unusedShaders[i], true);
            }
            
            m_unusedShaders.Clear();
        }
    }

    public void Update()
    {
        // The grid is queued again every frame with zero duration, so it appears for one draw per
        // frame and vanishes as soon as ShowGrid is false.
        if (m_showGrid)
        {
            DrawGrid();
        }
    }

    /// <summary>
    /// For each i, this queues one line parallel to x at z = i*size and one parallel to z at x =
    /// i*size. The two centre lines at i = 0 extend one extra cell on each side. With count 10 and
    /// size 1, ordinary lines run from -10 to 10, centre lines from -11 to 11, and 42 lines are
    /// queued in total.
    /// </summary>
    private void DrawGrid()
    {
        float maxGrid = m_gridCellsCount * m_gridCellsSize;
        for (int i = -m_gridCellsCount; i <= m_gridCellsCount; ++i)
        {
            // The -0.001 y term places every grid line just below y = 0.
            Vector3 offset = i * m_gridCellsSize * Vector3.forward - 0.001f * Vector3.up;
            if (i == 0)
            {
                DrawLine((maxGrid + m_gridCellsSize) * Vector3.left + offset, (maxGrid + m_gridCellsSize) * Vector3.right + offset, m_gridCenterColor);
            }
            else
            {
                DrawLine(maxGrid * Vector3.left + offset, maxGrid * Vector3.right + offset, m_gridColor);
            }

            offset = i * m_gridCellsSize * Vector3.right - 0.001f * Vector3.up;
            if (i == 0)
            {
                DrawLine((maxGrid + m_gridCellsSize)  * Vector3.back + offset, (maxGrid + m_gridCellsSize) * Vector3.forward + offset, m_gridCenterColor);
            }
            else
            {
                DrawLine(maxGrid * Vector3.back + offset, maxGrid * Vector3.forward + offset, m_gridColor);
            }
        }
    }

    public void OnPostRender()
    {
        // When mesh lines are enabled, LateUpdate has already drained the queues, so
        // immediate-mode drawing is skipped.
        if(useDX11lines) return;
        
        if (m_linesToDraw.Count > 0)
        {
            GL.PushMatrix();
            m_lineMaterial.SetPass(0);
            
            GL.Begin(GL.LINES);

            // The count is taken before the loop so entries re-enqueued during this pass are not
            // read again. The do-while is only reached when Count > 0, so it never dequeues from
            // an empty queue.
            int count = m_linesToDraw.Count;
            do
            {
                LineInfo lineInfo = m_linesToDraw.Dequeue();
                lineInfo.drawDuration -= Time.deltaTime;
                // A line is drawn in this pass whether or not it is re-enqueued; its remaining
                // duration only decides whether it returns next frame.
                if (lineInfo.drawDuration > 0.0f)
                {
                    m_linesToDraw.Enqueue(lineInfo);

                }
                GL.Color(lineInfo.color);
                GL.Vertex3(lineInfo.start.x, lineInfo.start.y, lineInfo.start.z);
                GL.Vertex3(lineInfo.end.x, lineInfo.end.y, lineInfo.end.z);
                --count;
            }
            while (count > 0);
            GL.End();

            GL.PopMatrix();
        }
        
        // Overlay lines use their own material and are drawn after the normal lines, with the same
        // drain-and-requeue rule.
        if (m_linesOverlayToDraw.Count > 0)
        {
            GL.PushMatrix();

            m_lineOverlayMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            int count = m_linesOverlayToDraw.Count;
            do
            {
                LineInfo lineInfo = m_linesOverlayToDraw.Dequeue();
                lineInfo.drawDuration -= Time.deltaTime;
                if (lineInfo.drawDuration > 0.0f)
                {
                    m_linesOverlayToDraw.Enqueue(lineInfo);
                }

                GL.Color(lineInfo.color);
                GL.Vertex3(lineInfo.start.x, lineInfo.start.y, lineInfo.start.z);
                GL.Vertex3(lineInfo.end.x, lineInfo.end.y, lineInfo.end.z);
                --count;
            } while (count > 0);

            GL.End();

            GL.PopMatrix();
        }
    }

    // For computing shaders
    [SerializeField] private ComputeShader _occlusionComputeShader;
    [SerializeField] private ComputeShader _uniformTexComputeShader;
    [SerializeField] private ComputeShader _lodComputeShader;
    
    public Material _reswizzleNormalsMaterial;
    
    public ComputeShader OcclusionComputeShader => _occlusionComputeShader;

    public ComputeShader UniformTexComputeShader => _uniformTexComputeShader;

    public ComputeShader LodComputeShader => _lodComputeShader;

    /// <summary>
    /// These flags limit the critical log to the first enqueue failure on each queue; later
    /// failures are silently dropped.
    /// </summary>
    private bool _overlayLinesError;
    private bool _linesError;
    public void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        DrawLine(start, end, color, false);
    }

    public void DrawLine(Vector3 start, Vector3 end, Color color, bool overlay)
    {
        DrawLine(start, end, color, overlay, 0.0f);
    }

    public void DrawLineDebug(Vector3 start, Vector3 end, Color color, bool overlay)
    {
        DrawLine(start, end, color, overlay);

        Debug.DrawLine(start, end, color);
    }

    /// <summary>
    /// Lines are discarded while the application is in sleep mode, so nothing accumulates in the
    /// queues then.
    /// </summary>
    public void DrawLine(Vector3 start, Vector3 end, Color color, bool overlay, float drawDuration)
    {
        if (_applicationFocusController.IsInSleepMode)
            return;

        if (overlay)
        {
            try
            {
                m_linesOverlayToDraw.Enqueue(new LineInfo(start, end, color, drawDuration));
            }
            catch (Exception ex)
            {
                if (!_overlayLinesError)
                {
                    Logger.LogCritical("Could not enqueue any more overlay lines to draw! " + ex);
                    _overlayLinesError = true;
                }
            }
        }
        else
        {
            try
            {
                m_linesToDraw.Enqueue(new LineInfo(start, end, color, drawDuration));
            }
            catch (Exception ex)
            {
                if (!_linesError)
                {
                    Logger.LogCritical("Could not enqueue any more lines to draw! " + ex);
                    _linesError = true;
                }
            }
        }
    }

    
    private DX11GizmoLines _gizmo;
    private DX11GizmoLines _gizmoOverlay;
    /// <summary>
    /// Renders a queue of lines as one mesh with line topology on its own GameObject, with shadows
    /// off. The vertex and colour arrays are reused while the line count stays the same.
    /// </summary>
    private class DX11GizmoLines
    {
        private MeshFilter _meshDX11;

        private Mesh _mesh;
        private Vector3[] verts;
        private Color[] colors;
        
        public DX11GizmoLines(Material mat)
        {
            _meshDX11 = new GameObject("_GizmoLines").AddComponent<MeshFilter>();
            _mesh = new Mesh();
            _meshDX11.sharedMesh = _mesh;
            
            var rend = _meshDX11.gameObject.AddComponent<MeshRenderer>();
            rend.sharedMaterial = mat;
            
            rend.shadowCastingMode = ShadowCastingMode.Off;
            rend.receiveShadows = false;
        }

        public void Show(bool state)
        {
            _meshDX11.gameObject.SetActive(state);
        }

        
        public void Update(Queue<LineInfo> linesToDraw)
        {
            // An empty queue clears the mesh and nulls verts, so the next non-empty call rebuilds
            // the arrays and indices.
            if(linesToDraw == null || linesToDraw.Count == 0)
            {
                _mesh.Clear();
                verts = null;
                return;
            }

            // The index buffer is identity (i maps to i), since each consecutive vertex pair is
            // one line. For example, 42 lines give 84 vertices and indices 0 to 83.
            bool initMesh = verts == null || verts.Length != linesToDraw.Count * 2;
            int[] ind = null;
            
            if (initMesh) 
            {
                _mesh.Clear();
                verts = new Vector3[linesToDraw.Count*2];
                ind = new int[verts.Length];
                colors = new Color[verts.Length];
                for (int i = 0; i < ind.Length; i++)
                {
                    ind[i] = i;
                }
            }
            
            // The count is snapshotted as in OnPostRender; id counts lines, so line id fills
            // vertices 2*id and 2*id+1.
            int count = linesToDraw.Count;
            int id = 0;
            do
            {
                LineInfo lineInfo = linesToDraw.Dequeue();
                lineInfo.drawDuration -= Time.deltaTime;
                if (lineInfo.drawDuration > 0.0f)
                {
                    linesToDraw.Enqueue(lineInfo);
                }
                count--;

                var col = lineInfo.color;
                // The start vertex gets alpha 0 and the end vertex alpha 1, so the colour alpha
                // varies along each line.
                col.a = 0;
                colors[id * 2] = col; 
                col.a = 1;
                colors[id * 2 + 1] = col;
                
                verts[id * 2] = lineInfo.start; 
                verts[id * 2 + 1] = lineInfo.end;

                id++;
            }
            while (count > 0);
            
            // Vertices are assigned before SetIndices so the indices never point past the vertex
            // array. Indices are set only on rebuild because the topology is unchanged otherwise.
            _mesh.vertices = verts;

            if (initMesh)
            {
                _mesh.SetIndices(ind, MeshTopology.Lines, 0);
            }
            _mesh.colors = colors;
            // Bounds are recalculated because vertex positions change every frame and the renderer
            // culls by those bounds.
            _mesh.RecalculateBounds();
        }
        
        /// <summary>
        /// Destroys both the mesh and the GameObject created in the constructor.
        /// </summary>
        public void Dispose()
        {
            Destroy(_mesh);
            Destroy(_meshDX11.gameObject);
        }
        
    }
    
    public Material m_dx11LineMaterial;
    public Material m_dx11LineOverlayMaterial;

    public bool useDX11lines = false;

    private void LateUpdate()
    {
        // Mesh lines are forced off on any graphics API other than Direct3D 11 or 12.
        if(useDX11lines && 
           SystemInfo.graphicsDeviceType != GraphicsDeviceType.Direct3D11  && 
           SystemInfo.graphicsDeviceType != GraphicsDeviceType.Direct3D12)
        {
            useDX11lines = false;
        }
        
        if (!useDX11lines)
        {
            // Both gizmos are created and disposed together, so checking _gizmo covers the overlay
            // one too.
            if (_gizmo != null)
            {
                _gizmo.Dispose();
                _gizmo = null;
                
                _gizmoOverlay.Dispose();
                _gizmoOverlay = null;
            }

            return;
        }

        // Lazily creates the two gizmos with materials loaded from Resources the first time mesh
        // lines are active.
        if (_gizmo == null)
        {
            m_dx11LineMaterial = (Material)Resources.Load("Materials/LineDX11");
            _gizmo = new DX11GizmoLines(m_dx11LineMaterial);
            
            m_dx11LineOverlayMaterial = (Material)Resources.Load("Materials/LineDX11_O");
            _gizmoOverlay = new DX11GizmoLines(m_dx11LineOverlayMaterial);
        }

        _gizmoOverlay.Show(useDX11lines);
        _gizmo.Show(useDX11lines);
        
        // LateUpdate runs after every Update, so the grid lines queued this frame are already in
        // the queues here.
        if (useDX11lines)
        {
            _gizmoOverlay.Update(m_linesOverlayToDraw);
            _gizmo.Update(m_linesToDraw);
        }
    }

    /// <summary>
    /// Expects "width;height", so "1920;1080" gives 1920 by 1080. Tokens past the second are
    /// ignored, fewer than two throws IndexOutOfRangeException, and a non-integer throws
    /// FormatException.
    /// </summary>
    public void SetResolution(string res)
    {
        Logger.Log("Set resolution : " + res + "\n", Logger.DebugMask.GRAPHICS);
        string[] tokens = res.Split(';');
        SetResolution(int.Parse(tokens[0]), int.Parse(tokens[1]));
    }

    public void SetResolution(int width, int height)
    {
        // Passes false for fullscreen, so the window stays windowed at the new size.
        Screen.SetResolution(width, height, false);
    }


}
