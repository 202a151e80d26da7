/*
 * Keeps every measuring ruler in the scene as a HUDRuler component that draws a double-arrow line
 * between two endpoints with a formatted length label. Each endpoint is stored in the local space
 * of an optional parent node, so its world position follows that node. UpdateMeasuresAndLabel
 * turns the endpoints into the renderer's start, end and label. All rulers are registered in a
 * static IdPool under an integer id, which the static show, hide, lookup and redraw helpers walk.
 * Create must build the components, register the id and set the endpoints before activating the
 * object. Measure drawing then shifts the line sideways along a normal chosen from mesh faces and
 * cursor motion.
 */
using System.Collections.Generic;
using UnityEngine;

using LORREDOR.Utils;
using LORREDOR.Utils.Meshes;
using static LORREDOR.Utils.MathUtils;
using LORREDOR.Displayer.Commands;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Layers;


/// <summary>
/// Holds a ruler and its two parent nodes through their reference objects rather than directly, and
/// resolves them only when read. The references are the ones captured at construction, so
/// reparenting the ruler later does not change this record.
/// </summary>
public class RulerParentData
{
    private HUDRulerReference m_rulerRef;
    private NodeReference m_startParentNodeRef;
    private NodeReference m_endParentNodeRef;

    public HUDRuler Ruler
    {
        get
        {
            return m_rulerRef.Ruler;
        }
    }

    public Node StartParentNode
    {
        get
        {
            // A ruler with no start node at capture time leaves a null reference here, and the
            // property then returns null instead of resolving it.
            return (m_startParentNodeRef == null) ? null : m_startParentNodeRef.Node;
        }
    }

    public Node EndParentNode
    {
        get
        {
            return (m_endParentNodeRef == null) ? null : m_endParentNodeRef.Node;
        }
    }

    public RulerParentData(HUDRuler ruler)
    {
        // Reference creates the ruler's reference on first use, so this field is not null for a
        // record built from a live ruler.
        m_rulerRef = ruler.Reference;
        m_startParentNodeRef = (ruler.StartParentNode == null) ? null : ruler.StartParentNode.Reference;
        m_endParentNodeRef = (ruler.EndParentNode == null) ? null : ruler.EndParentNode.Reference;
    }

    public RulerParentData(RulerParentData data)
    {
        // Copies the reference objects themselves, so both records resolve to the same ruler and
        // nodes.
        m_rulerRef = data.m_rulerRef;
        m_startParentNodeRef = data.m_startParentNodeRef;
        m_endParentNodeRef = data.m_endParentNodeRef;
    }
}

/// <summary>
/// Script pour les rules sur les HUD du jeu.
/// </summary>
public class HUDRuler : MonoBehaviour
{
    public Vector3 approxNormal;

    /// <summary>
    /// Identifiant entier de la règle.
    /// </summary>
    private int m_id = -1;

    /// <summary>
    /// Renderer utilisé.
    /// </summary>
    private HUDArrowLineRenderer m_arrowLineRenderer;

    /// <summary>
    /// Les infos liées au premier coin de la règle
    /// </summary>
    private EndPointInfo m_startPoint;

    /// <summary>
    /// Les infos liées au deuxième coin de la règle
    /// </summary>
    private EndPointInfo m_endPoint;

    /// <summary>
    /// La longueur de la règle
    /// </summary>
    private float m_rulerLength;

    /// <summary>
    /// Indicateur que la règle est détruite.
    /// </summary>
    private bool m_isDeleted = false;
    

    /// <summary>
    /// Label de la règle.
    /// </summary>
    private string m_rulerLengthLabel = string.Empty;



    /// <summary>
    /// When true, the line is drawn shifted away from the measured points by each endpoint's
    /// measure-drawing offset, with connecting lines drawn back to the points.
    /// </summary>
    private bool m_isMeasureDrawing = false;
    /// <summary>
    /// Candidate offset directions, cleared and rebuilt on each UpdateMeasureDrawing call.
    /// </summary>
    private List<Vector3> m_measurementDrawingsPossibleNormals;
    /// <summary>
    /// Cursor travel, in the units of the cursor's MouseDeltaPosition, that must build up while
    /// another candidate is the best match before the chosen normal switches.
    /// </summary>
    private float m_distSinceSelectedNormalChangedThreshold = 20f;
    /// <summary>
    /// Index into the candidate list of the normal in use. -1 means none has been chosen yet, and
    /// the non-edit update then does nothing.
    /// </summary>
    private int m_lastSelectedNormalIndex = -1;
    /// <summary>
    /// Running cursor travel since a different candidate became the best match. It is reset to zero
    /// on each switch, or when the best match equals the current choice.
    /// </summary>
    private float m_distSinceSelectedNormalChanged = 0f;
    /// <summary>
    /// Length recorded when the offset was last set. UpdateMeasuresAndLabel rebuilds the offset
    /// once the measured length drifts more than 0.01 from it.
    /// </summary>
    private float m_rulerLengthAtMeasureDrawing = 0f;
    /// <summary>
    /// Signed distance along the chosen normal from the ruler's midpoint. It is saved in edit mode
    /// and reused to rebuild the offset outside it.
    /// </summary>
    private float m_lastMeasureDrawingWorldOffsetProj = 0f;
    /// <summary>
    /// Squared length, so an offset shorter than about 0.0316 world units turns measure drawing
    /// off.
    /// </summary>
    private float m_minMeasureDrawingExtentSqrLength = 0.001f;

    /// <summary>
    /// Created on the first read of Reference and then shared by every caller.
    /// </summary>
    private HUDRulerReference m_reference;



    /// <summary>
    /// Picks the display unit once, on the first call, and caches it in the static m_unit for every
    /// ruler. Without a GuidelineManager it logs an error and falls back to millimetres.
    /// </summary>
    public static string FormatMeasure(float length)
    {
        if (m_unit == null)
        {
            if (GuidelineManager.GetInstance() != null)
            {
                m_unit = GuidelineManager.GetInstance().GetUserMeasureUnit();
            }
            else
            {
                Logger.LogError("Unable to find user unit. Set default unit : mm\n");
                m_unit = "mm";
            }
        }

        // Any unit string other than "mm" formats the length in imperial feet.
        if (m_unit == "mm")
        {
            return MathUtils.FormatLengthMetric(length, MathUtils.MetricLengthFormat.Millimeters, true, true);
        }
        else
        {
            return MathUtils.FormatLengthImperial(length, true, MathUtils.ImperialLengthFormat.Feet);
        }
    }


    /// <summary>
    /// Lit l'identifiant entier de la règle.
    /// </summary>
    public int Id
    {
        get
        {
            return m_id;
        }
    }

    public HUDRulerReference Reference
    {
        get
        {
            // Creating the reference lazily keeps a single HUDRulerReference per ruler.
            if (m_reference == null)
            {
                m_reference = new HUDRulerReference(this);
            }

            return m_reference;
        }
    }

    /// <summary>
    /// Lit la position de départ de la règle.
    /// </summary>
    public Vector3 StartWorldPosition
    {
        get
        {
            return m_startPoint.WorldPosition;
        }
    }

    /// <summary>
    /// Lit la longueur de la règle.
    /// </summary>
    public float Length
    {
        get
        {
            // Recomputed on each read from the endpoints' current world positions. It ignores the
            // measure-drawing offsets and moves with the parent nodes.
            return (m_endPoint.WorldPosition - m_startPoint.WorldPosition).magnitude;
        }
    }

    /// <summary>
    /// La référence vers le Node dont la règle démarre
    /// </summary>
    public Node StartParentNode
    {
        get
        {
            return (m_startPoint.parentNodeRef == null) ? null : m_startPoint.parentNodeRef.Node;
        }
        set
        {
            // Only the reference changes and localPosition is kept, so the same local coordinates
            // are then read in the new node's space.
            m_startPoint.parentNodeRef = (value == null) ? null : value.Reference;
        }
    }

    /// <summary>
    /// Lit la position de fin de la règle.
    /// </summary>
    public Vector3 EndWorldPosition
    {
        get
        {
            return m_endPoint.WorldPosition;
        }
    }

    /// <summary>
    /// La référence vers le Node où la règle se termine
    /// </summary>
    public Node EndParentNode
    {
        get
        {
            return (m_endPoint.parentNodeRef == null) ? null : m_endPoint.parentNodeRef.Node;
        }
        set
        {
            m_endPoint.parentNodeRef = (value == null) ? null : value.Reference;
        }
    }

    public EndPointInfo StartPoint
    {
        get
        {
            // EndPointInfo is a class, so callers get the live endpoint, and changes made through
            // it affect this ruler.
            return m_startPoint;
        }
    }

    public EndPointInfo EndPoint
    {
        get
        {
            return m_endPoint;
        }
    }

    /// <summary>
    /// Lit si la règle est jetée
    /// </summary>
    public bool IsDeleted
    {
        get
        {
            return m_isDeleted;
        }
        set
        {
            // Deleting hides the ruler, which also disables the component. Clearing the flag shows
            // the ruler whatever the global ShowRulers setting is.
            m_isDeleted = value;

            if (m_isDeleted)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }



    public bool IsMeasureDrawing
    {
        get
        {
            return m_isMeasureDrawing;
        }
        set
        {
            m_isMeasureDrawing = value;

            // Records the current length as the baseline, so the next UpdateMeasuresAndLabel does
            // not immediately rebuild the offset. The stored offsets themselves are left as they
            // are.
            m_rulerLengthAtMeasureDrawing = Length;
        }
    }

    public RulerParentData GetParentData()
    {
        return new RulerParentData(this);
    }

    /// <summary>
    /// Returns null rather than an empty list when no ruler touches the node, so callers must check
    /// for null. A ruler with both ends on the node is added once.
    /// </summary>
    public static List<RulerParentData> GetRulersAttachedToNode(Node node)
    {
        List<RulerParentData> result = null;

        List<HUDRuler> rulers = m_rulers.GetAllObjects();

        for (int i = 0; i < rulers.Count; i++)
        {
            HUDRuler ruler = rulers[i];
            if (ruler.StartParentNode == node || ruler.EndParentNode == node)
            {
                if (result == null)
                {
                    result = new List<RulerParentData>();
                }

                result.Add(ruler.GetParentData());
            }
        }

        return result;
    }

    /// <summary>
    /// Montre ou cache les règles.
    /// </summary>
    public static bool ShowRulers
    {
        get
        {
            return m_showRulers;
        }
        set
        {
            m_showRulers = value;
            if (m_showRulers)
            {
                // ShowAll skips rulers marked deleted, while HideAll hides every ruler.
                ShowAll();
            }
            else
            {
                HideAll();
            }
        }
    }

    public static int MaxRulerInternalId
    {
        get
        {
            return m_rulers.MaxAllocatedId;
        }
        set
        {
            m_rulers.MaxAllocatedId = value;
        }
    }

    /// <summary>
    /// Méthode appellée pour updater et dessiner toutes les lignes maintenant
    /// Normalement, les lignes sont dessinées dans la méthode LateUpdate() pour éviter tout décalage pendant les manipulations.
    /// Cependant certaines manipulations (comme la translation de nodes) modifient directement les positions sans passer par les méthodes Update et LateUpdate de HUDRuler.
    /// Il faut forcer la mise à jour et dessin des lignes dans certains cas comme celui là
    /// </summary>
    public static void UpdateAndDrawAllLinesNow()
    {
        // Hidden rulers are skipped because Hide sets enabled to false. For the rest, the
        // renderer's LateUpdate is called directly, so the lines are refreshed now instead of
        // waiting for the next frame's LateUpdate.
        List<HUDRuler> rulers = m_rulers.GetAllObjects();

        for (int i = 0; i < rulers.Count; i++)
        {
            HUDRuler ruler = rulers[i];
            if (ruler.enabled)
            {
                ruler.UpdateMeasuresAndLabel();
                ruler.m_arrowLineRenderer.LateUpdate();
            }
        }
    }

    /// <summary>
    /// Initialise un nouveau objet ruler créé au début dela mesure
    /// </summary>
    public static HUDRuler Create(Vector3 start, Node startParentNode, Vector3 end, Node endParentNode)
    {
        // An id of -1 asks the pool for a newly allocated id.
        return Create(-1, start, startParentNode, end, endParentNode);
    }

    /// <summary>
    /// Initialise un nouveau objet ruler créé au début dela mesure
    /// </summary>
    public static HUDRuler Create(int id, Vector3 start, Node startParentNode, Vector3 end, Node endParentNode)
    {
        // Zero normals, no mesh and vertex ids of -1 leave surfaceNormals null and the approximate
        // normals at zero.
        return Create(id, start, Vector3.zero, startParentNode, null, -1, -1, end, Vector3.zero, endParentNode, null, -1, -1);
    }


    public static HUDRuler Create(Vector3 start, Vector3 startNormal, Node startParentNode, CustomMeshCollider startParentMesh, int startVertexId1, int startVertexId2, Vector3 end, Vector3 endNormal, Node endParentNode, CustomMeshCollider endParentMesh, int endVertexId1, int endVertexId2)
    {
        return Create(-1, start, startNormal, startParentNode, startParentMesh, startVertexId1, startVertexId2, end, endNormal, endParentNode, endParentMesh, endVertexId1, endVertexId2);
    }


    /// <summary>
    /// Builds the object, registers it in the pool, configures its renderer and endpoints, and only
    /// then activates it.
    /// </summary>
    public static HUDRuler Create(int id, Vector3 start, Vector3 startNormal, Node startParentNode, CustomMeshCollider startParentMesh, int startVertexId1, int startVertexId2, Vector3 end, Vector3 endNormal, Node endParentNode, CustomMeshCollider endParentMesh, int endVertexId1, int endVertexId2)
    {
        // Initialization
        string rulerLabel = HUDRuler.FormatMeasure(0.0f);
        // The name starts from the label for a zero length and is renamed on every
        // UpdateMeasuresAndLabel.
        GameObject go = new GameObject("ruler_" + rulerLabel);
        go.layer = LayerDefines.ruler;
        // Keeping the object inactive defers Awake and OnEnable until the endpoints and parent
        // nodes are set. OnEnable can then subscribe to the parent nodes' drag events.
        go.SetActive(false);
        HUDRuler hudRuler = go.AddComponent<HUDRuler>();
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        // The Materials/Ruler asset is loaded from Resources for each new ruler.
        Material mat = (Material)Resources.Load("Materials/Ruler");
        mr.material = mat;
        
        // A requested id is tried first. If the pool does not accept it, a new id is allocated, so
        // m_id can differ from the id passed in.
        if (id >= 0)
        {
            if (!m_rulers.AddObject(id, hudRuler))
            {
                id = m_rulers.AddObject(hudRuler);
            }
        }
        else
        {
            id = m_rulers.AddObject(hudRuler);
        }
        hudRuler.m_id = id;

        hudRuler.m_arrowLineRenderer = go.AddComponent<HUDArrowLineRenderer>();
        hudRuler.m_arrowLineRenderer.m_arrowType = ArrowType.Double;
        hudRuler.m_arrowLineRenderer.m_arrowLength = 10f;
        hudRuler.m_arrowLineRenderer.m_arrowWidth = 10f;
        hudRuler.m_arrowLineRenderer.m_arrowColor = GraphicsManager.GetInstance().m_rulerArrowColor;
        hudRuler.m_arrowLineRenderer.m_lineColor = GraphicsManager.GetInstance().m_rulerLineColor;
        hudRuler.m_arrowLineRenderer.m_overlay = false;
        hudRuler.m_arrowLineRenderer.m_label = rulerLabel;
        hudRuler.m_arrowLineRenderer.m_showLabel = true;
        hudRuler.m_arrowLineRenderer.m_labelColor = GraphicsManager.GetInstance().m_rulerLabelColor;
        // Clicking the drawn line goes to OnClick.
        hudRuler.m_arrowLineRenderer.OnClick += hudRuler.OnClick;

        // Both endpoints must exist before UpdateRuler writes into them.
        hudRuler.m_startPoint = new EndPointInfo();
        hudRuler.m_endPoint = new EndPointInfo();

        // Update start and end positions
        hudRuler.UpdateRuler(start, startNormal, startParentNode, startParentMesh, startVertexId1, startVertexId2, end, endNormal, endParentNode, endParentMesh, endVertexId1, endVertexId2);

        // Display ruler
        go.SetActive(true);

        return hudRuler;
    }

    #region Unity Methods

    /// <summary>
    /// The manager and camera caches are static, so the first ruler to wake fills them and later
    /// rulers reuse them.
    /// </summary>
    private void Awake()
    {
        if (m_manipulationManager == null)
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }
        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }
        if (m_camera == null)
        {
            m_camera = CameraController.Main.Camera;
        }
    }
    #endregion


    /// <summary>
    /// Change la couleur de la règle
    /// </summary>
    /// <param name="color"></param>
    public void SetLinesColor(Color color)
    {
        // Arrow and line get the same colour. ResetLinesColor restores the two separate defaults
        // from GraphicsManager.
        m_arrowLineRenderer.m_arrowColor = m_arrowLineRenderer.m_lineColor = color;
    }

    /// <summary>
    /// Réinitialise la couleur par défaut de la règle
    /// </summary>
    public void ResetLinesColor()
    {
        m_arrowLineRenderer.m_arrowColor = GraphicsManager.GetInstance().m_rulerArrowColor;
        m_arrowLineRenderer.m_lineColor = GraphicsManager.GetInstance().m_rulerLineColor;
    }

    public static HUDRuler GetRuler(int id)
    {
        return m_rulers.GetObjectById(id);
    }


    /// <summary>
    /// Cache les rules.
    /// </summary>
    private static void HideAll()
    {
        // Every registered ruler is hidden, deleted or not.
        List<HUDRuler> rulers = m_rulers.GetAllObjects();
        for (int i = 0; i < rulers.Count; i++)
        {
            rulers[i].Hide();
        }

        m_showRulers = false;
    }

    /// <summary>
    /// Montre les rules.
    /// </summary>
    private static void ShowAll()
    {
        List<HUDRuler> rulers = m_rulers.GetAllObjects();
        for (int i = 0; i<rulers.Count; i++)
        {
            HUDRuler r = rulers[i];
            if (!r.IsDeleted)
            {
                r.Show();
            }
        }

        m_showRulers = true;
    }

    public static List<HUDRuler> GetAll()
    {
        return m_rulers.GetAllObjects();
    }

    private void OnClick()
    {
        // A click that ends a ruler move only restores the mode saved when the move began, instead
        // of removing the ruler.
        if (m_manipulationManager.ManipMode == ManipMode.MoveRuler)
        {
            m_manipulationManager.ManipMode = m_lastManipMode;
            return;
        }
        if (!m_isDeleted)
        {
            // Removal goes through the command manager as a RemoveRulerCommand rather than
            // destroying the ruler here.
            CommandManager.GetInstance().SetCommand<RemoveRulerCommand>(this);
        }
    }


    #region ruler move

    private void OnPressed()
    {
        // The move mode starts only after a short delay, through the coroutine below.
        StartCoroutine(SetMoveRulerMode());
    }

    private System.Collections.IEnumerator SetMoveRulerMode()
    {
        // Waits 0.15 seconds before checking, so the mode switch happens that long after the
        // press.
        yield return new WaitForSeconds(0.15f);

        // Skipped for deleted rulers and while a ruler is already being placed or moved, so the
        // saved mode is never one of those two ruler modes.
        if (!m_isDeleted && m_manipulationManager.ManipMode != ManipMode.Ruler && m_manipulationManager.ManipMode != ManipMode.MoveRuler)
        {
            // m_lastManipMode is static and shared by all rulers. It is the mode that OnClick and
            // OnReleased restore.
            m_lastManipMode = m_manipulationManager.ManipMode;
            m_manipulationManager.CurrentRuler = this;
            m_manipulationManager.ManipMode = ManipMode.MoveRuler;
            // Clearing the normal choice makes the next edit-mode UpdateMeasureDrawing pick a
            // fresh candidate at once.
            m_lastSelectedNormalIndex = -1;
            m_distSinceSelectedNormalChanged = 0f;
        }
    }

    private void OnReleased()
    {
        // Only a move in progress is ended; other modes are left as they are.
        if (m_manipulationManager.ManipMode == ManipMode.MoveRuler)
        {
            m_manipulationManager.ManipMode = m_lastManipMode;
        }
    }
    #endregion

    public void Destroy()
    {
        // Unregistering first means pool-wide helpers such as GetAll stop returning this ruler
        // before Unity destroys the object.
        m_rulers.RemoveObject(m_id);
        Destroy(gameObject);
    }


    #region UnityMethods
    private void OnEnable()
    {
        // Subscriptions exist only while the component is enabled, so a hidden ruler does not
        // update when its nodes are dragged. A ruler with both ends on the same node subscribes
        // twice, and OnDisable removes both.
        if (StartParentNode != null)
        {
            DragableNode node = StartParentNode as DragableNode;
            if (node != null)
            {
                node.DragMoveEvent += UpdateMeasuresAndLabel;
            }
        }

        if (EndParentNode != null)
        {
            DragableNode node = EndParentNode as DragableNode;
            if (node != null)
            {
                node.DragMoveEvent += UpdateMeasuresAndLabel;
            }
        }
    }

    private void OnDisable()
    {
        // Mirrors OnEnable, removing the same handlers from the current parent nodes.
        if (StartParentNode != null)
        {
            DragableNode node = StartParentNode as DragableNode;
            if (node != null)
            {
                node.DragMoveEvent -= UpdateMeasuresAndLabel;
            }
        }

        if (EndParentNode != null)
        {
            DragableNode node = EndParentNode as DragableNode;
            if (node != null)
            {
                node.DragMoveEvent -= UpdateMeasuresAndLabel;
            }
        }
    }
    #endregion


    /// <summary>
    /// Cache la règle
    /// </summary>
    public void Hide()
    {
        // Disabling the component runs OnDisable and drops the drag subscriptions.
        enabled = false;
        m_arrowLineRenderer.Hide();
    }

    /// <summary>
    /// Montre la règle
    /// </summary>
    public void Show()
    {
        // Enabling runs OnEnable and subscribes to the drag events again.
        enabled = true;
        m_arrowLineRenderer.Show();
    }



    public void UpdateRuler(Vector3 start, Vector3 startNormal, Node startParentNode, CustomMeshCollider startParentMesh, int startVertexId1, int startVertexId2, 
        Vector3 end, Vector3 endNormal, Node endParentNode, CustomMeshCollider endParentMesh, int endVertexId1, int endVertexId2)
    {
        // With a parent node, the point and normal are stored in that node's local space so they
        // follow its transform. Without one, the given world values are stored as they are.
        if (startParentNode != null)
        {
            m_startPoint.parentNodeRef = startParentNode.Reference;
            m_startPoint.localPosition = startParentNode.Transform.InverseTransformPoint(start);

            m_startPoint.approxSurfaceNormal = startParentNode.Transform.InverseTransformDirection(startNormal);
            m_startPoint.parentMeshCollider = startParentMesh;
            m_startPoint.vertexId1 = startVertexId1;
            m_startPoint.vertexId2 = startVertexId2;
            // May replace approxSurfaceNormal with the average of the mesh face normals found from
            // the vertex ids.
            m_startPoint.UpdateNormals();

            
        }
        else
        {
            m_startPoint.localPosition = start;
            m_startPoint.approxSurfaceNormal = startNormal;
        }

        if (endParentNode != null)
        {
            m_endPoint.parentNodeRef = endParentNode.Reference;
            m_endPoint.localPosition = endParentNode.Transform.InverseTransformPoint(end);

            m_endPoint.approxSurfaceNormal = endParentNode.Transform.InverseTransformDirection(endNormal);
            m_endPoint.parentMeshCollider = endParentMesh;
            m_endPoint.vertexId1 = endVertexId1;
            m_endPoint.vertexId2 = endVertexId2;
            m_endPoint.UpdateNormals();

        }
        else
        {
            m_endPoint.localPosition = end;
            m_endPoint.approxSurfaceNormal = endNormal;
        }

        // The arrow plane normal must not lie along the line. A horizontal ruler along (1,0,0) has
        // y 0 and uses up. A vertical ruler along (0,1,0) has y 1, which is at least 0.9, and uses
        // forward.
        if (Mathf.Abs((m_endPoint.WorldPosition - m_startPoint.WorldPosition).normalized.y) < 0.9f)
        {
            m_arrowLineRenderer.normal = Vector3.up;
        }
        else
        {
            m_arrowLineRenderer.normal = Vector3.forward;
        }

        // Pushes the new positions to the renderer and refreshes the label.
        UpdateMeasuresAndLabel();
    }



    /// <summary>
    /// Chooses a direction and distance for shifting the drawn line. It builds candidate normals,
    /// then picks one from cursor movement in edit mode or reuses the last pick otherwise. Finally
    /// it turns the cursor's position, or the saved distance, into a world offset shared by both
    /// endpoints.
    /// </summary>
    public void UpdateMeasureDrawing(bool editMode)
    {
        if (m_measurementDrawingsPossibleNormals == null)
        {
            m_measurementDrawingsPossibleNormals = new List<Vector3>();
        }
        m_measurementDrawingsPossibleNormals.Clear();

        // Without mesh face normals at either end, the approximate normals are used. The start
        // normal is taken if the two are parallel within dot1degEpsilon; otherwise their
        // normalized sum is used, e.g. (0,1,0) and (1,0,0) give about (0.707,0.707,0).
        if (m_startPoint.surfaceNormals == null && m_endPoint.surfaceNormals == null)
        {
            Vector3 n1 = m_startPoint.WorldApproxSurfaceNormal;
            Vector3 n2 = m_endPoint.WorldApproxSurfaceNormal;

            if (Vector3.Dot(n1, n2) >= 1f - dot1degEpsilon)
            {
                n1.Normalize();
                m_measurementDrawingsPossibleNormals.Add(n1);
            }
            else
            {
                Vector3 n = n1 + n2;
                n.Normalize();
                m_measurementDrawingsPossibleNormals.Add(n);
            }
        }
        else if (m_startPoint.surfaceNormals == null) 
        {
            // Only the end has face normals in this branch, yet it takes the start's approximate
            // normal.
            Vector3 n = m_startPoint.WorldApproxSurfaceNormal;
            n.Normalize();
            m_measurementDrawingsPossibleNormals.Add(n);
        }
        else if (m_endPoint.surfaceNormals == null)
        {
            // Only the start has face normals here, and the end's approximate normal is used.
            Vector3 n = m_endPoint.WorldApproxSurfaceNormal;
            n.Normalize();
            m_measurementDrawingsPossibleNormals.Add(n);
        }
        else
        {
            // With face normals at both ends, each start normal that matches some end normal
            // within the tolerance is added once. Only shared face orientations remain, and the
            // list is empty when none match.
            for (int i = 0; i < m_startPoint.surfaceNormals.Length; i++)
            {
                Vector3 a = m_startPoint.GetWorldSurfaceNormal(i);
                for (int j= 0; j < m_endPoint.surfaceNormals.Length; j++)
                {
                    Vector3 b = m_endPoint.GetWorldSurfaceNormal(j);

                    if (Vector3.Dot(a, b) >= 1f - dot1degEpsilon)
                    {
                        m_measurementDrawingsPossibleNormals.Add(a);
                        break;
                    }
                }
            }
        }

        if (m_measurementDrawingsPossibleNormals.Count == 0)
        {
            // With no candidate, two directions perpendicular to the ruler are built. Example: a
            // ruler along (1,0,0) gives v = (0,0,1) and w = (0,1,0).
            Vector3 u = m_endPoint.WorldPosition - m_startPoint.WorldPosition;
            u.Normalize();

            Vector3 v = Vector3.Cross(u, Vector3.up);
            // A vertical ruler makes the cross product with up near zero, so no candidate is added
            // and the method changes nothing.
            if (v.sqrMagnitude > Mathf.Epsilon)
            {
                Vector3 w = Vector3.Cross(v, u);

                m_measurementDrawingsPossibleNormals.Add(v);
                m_measurementDrawingsPossibleNormals.Add(w);
            }
        }
        else if (m_measurementDrawingsPossibleNormals.Count == 1)
        {
            Vector3 u = m_endPoint.WorldPosition - m_startPoint.WorldPosition;
            u.Normalize();

            // With one candidate, a second direction is added that is perpendicular to both that
            // normal and the ruler.
            Vector3 v = Vector3.Cross(m_measurementDrawingsPossibleNormals[0], u);
            m_measurementDrawingsPossibleNormals.Add(v);
        }


        if (m_measurementDrawingsPossibleNormals.Count > 0)
        {
            Vector3 P1 = m_startPoint.WorldPosition;
            Vector3 P2 = m_endPoint.WorldPosition;
            // The offset is measured from the ruler's midpoint, and p is that midpoint on screen.
            Vector3 P = 0.5f * (P1 + P2);

            Vector3 p = m_camera.WorldToScreenPoint(P);
            bool hasSelection = false;
            Vector3 n = Vector3.zero;

            if (editMode)
            {
                if (m_measurementDrawingsPossibleNormals.Count > 1)
                {
                    // The candidate whose on-screen direction best lines up with the cursor's
                    // motion wins. Abs makes opposite directions count equally, so either sign of
                    // a normal matches.
                    Vector3 delta = UIMainController.Instance.Cursor.MouseDeltaPosition;

                    int bestIndex = -1;
                    float cursorMoveDistance = delta.magnitude;

                    // If the cursor did not move, bestIndex stays -1 and no new best is computed.
                    if (cursorMoveDistance > Mathf.Epsilon)
                    {
                        delta /= cursorMoveDistance;

                        float bestDot = float.NegativeInfinity;
                        for (int i = 0; i < m_measurementDrawingsPossibleNormals.Count; i++)
                        {
                            Vector3 normal = m_measurementDrawingsPossibleNormals[i];

                            // On-screen direction of a candidate, from the projected midpoint to
                            // the projected point one unit along the normal.
                            Vector3 q = m_camera.WorldToScreenPoint(P + normal) - p;
                            q.Normalize();

                            float dot = Mathf.Abs(Vector3.Dot(delta, q));

                            if (dot > bestDot)
                            {
                                bestDot = dot;
                                hasSelection = true;
                                n = normal;
                                bestIndex = i;
                            }
                        }
                    }

                    // A different best match takes over only after the cursor has moved 20 units
                    // in total while it stayed different. Example: moves of 8, 7 and 6 keep the
                    // old normal for two calls and switch on the third, at 21.
                    if (m_lastSelectedNormalIndex >= 0)
                    {
                        if (bestIndex >= 0)
                        {
                            if (m_lastSelectedNormalIndex != bestIndex)
                            {
                                m_distSinceSelectedNormalChanged += cursorMoveDistance;
                                if (m_distSinceSelectedNormalChanged >= m_distSinceSelectedNormalChangedThreshold)
                                {
                                    m_lastSelectedNormalIndex = bestIndex;
                                    m_distSinceSelectedNormalChanged = 0f;
                                }
                                else
                                {
                                    n = m_measurementDrawingsPossibleNormals[m_lastSelectedNormalIndex];
                                    bestIndex = m_lastSelectedNormalIndex;
                                }
                            }
                            else
                            {
                                // Same best match as before, so the counter restarts.
                                m_distSinceSelectedNormalChanged = 0f;
                            }
                        }
                        else
                        {
                            // No cursor motion this time keeps the previous choice.
                            n = m_measurementDrawingsPossibleNormals[m_lastSelectedNormalIndex];
                            hasSelection = true;
                        }
                    }
                    else
                    {
                        // The first choice is taken at once. It stays -1 if the cursor has not
                        // moved yet.
                        m_lastSelectedNormalIndex = bestIndex;
                        m_distSinceSelectedNormalChanged = 0f;
                    }
                }
                else
                {
                    n = m_measurementDrawingsPossibleNormals[0];
                    hasSelection = true;
                }
            }
            else if (m_lastSelectedNormalIndex >= 0)
            {
                // Outside edit mode the last chosen normal is reused, and nothing is done if none
                // was ever chosen.
                n = m_measurementDrawingsPossibleNormals[m_lastSelectedNormalIndex];
                hasSelection = true;
            }

            if (hasSelection)
            {
                // w is normal to the plane containing the ruler and the chosen normal, so the
                // cursor ray hits the plane in which the line is shifted.
                Vector3 w = Vector3.Cross(P2 - P1, n);
                w.Normalize();

                Plane3 plane = new Plane3(w, P1);

                Ray ray = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);

                Vector3 q = Vector3.zero;
                if (GetRay3Plane3Intersection(ray, plane, out q))
                {
                    // Signed distance of the hit point from the midpoint along the normal; its
                    // sign decides which side the line goes.
                    float offsetDistance = Vector3.Dot(q - P, n);

                    if (editMode)
                    {
                        m_lastMeasureDrawingWorldOffsetProj = offsetDistance;
                    }
                    else
                    {
                        // Outside edit mode the saved distance is used, so a ruler whose length
                        // changed keeps the same offset distance along the current normal.
                        offsetDistance = m_lastMeasureDrawingWorldOffsetProj;
                    }

                    Vector3 W = P + offsetDistance * n;

                    Vector3 offset = W - P;

                    // Example: an offset of length 0.02 has a squared length of 0.0004, which is
                    // under 0.001, so measure drawing is turned off and the offsets are cleared.
                    if (offset.sqrMagnitude >= m_minMeasureDrawingExtentSqrLength)
                    {
                        // Both endpoints get the same world offset, each stored in its own
                        // parent's local space by the setter.
                        m_startPoint.WorldMeasureDrawingOffset = offset;
                        m_endPoint.WorldMeasureDrawingOffset = offset;
                        // Resetting the baseline keeps UpdateMeasuresAndLabel from rebuilding the
                        // offset right away.
                        m_rulerLengthAtMeasureDrawing = Length;

                        m_isMeasureDrawing = true;
                    }
                    else
                    {
                        m_startPoint.measureDrawingLocalOffset = Vector3.zero;
                        m_endPoint.measureDrawingLocalOffset = Vector3.zero;

                        m_isMeasureDrawing = false;
                    }
                }
            }
        }
    }

    public void SetMeasureDrawingData(Vector3 startMeasureDrawingLocalOffset, Vector3 endMeasureDrawingLocalOffset)
    {
        // The offsets are taken as already in each parent node's local space. The cursor state
        // used by UpdateMeasureDrawing is left untouched.
        m_startPoint.measureDrawingLocalOffset = startMeasureDrawingLocalOffset;
        m_endPoint.measureDrawingLocalOffset = endMeasureDrawingLocalOffset;
        m_rulerLengthAtMeasureDrawing = Length;

        m_isMeasureDrawing = true;
    }

    public void DisableMeasureDrawing()
    {
        // Clearing both offsets as well as the flag means a later SetMeasureDrawingData or
        // UpdateMeasureDrawing starts from no shift.
        m_isMeasureDrawing = false;

        m_startPoint.measureDrawingLocalOffset = Vector3.zero;
        m_endPoint.measureDrawingLocalOffset = Vector3.zero;
    }

    /// <summary>
    /// Copies the endpoints into the renderer, shifted when measure drawing is on, then measures
    /// the length between the drawn ends and refreshes the label and object name. It runs on
    /// creation, after UpdateRuler, on parent drag events and from UpdateAndDrawAllLinesNow.
    /// </summary>
    public void UpdateMeasuresAndLabel()
    {
        if (m_isMeasureDrawing)
        {
            Vector3 h1 = m_startPoint.WorldPosition;
            Vector3 h2 = m_endPoint.WorldPosition;

            Vector3 off1 = m_startPoint.WorldMeasureDrawingOffset;
            Vector3 off2 = m_endPoint.WorldMeasureDrawingOffset;
            
            m_arrowLineRenderer.m_start = m_startPoint.WorldPosition + off1;
            m_arrowLineRenderer.m_end = m_endPoint.WorldPosition + off2;

            // Extension lines from each measured point to the shifted line are drawn with
            // DrawUtils on every call, in the measure-drawing colour.
            DrawUtils.DrawLine(h1, m_arrowLineRenderer.m_start, m_graphicsManager.m_rulerMeasureDrawingColor, false);
            DrawUtils.DrawLine(h2, m_arrowLineRenderer.m_end, m_graphicsManager.m_rulerMeasureDrawingColor, false);
        }
        else
        {
            m_arrowLineRenderer.m_start = m_startPoint.WorldPosition;
            m_arrowLineRenderer.m_end = m_endPoint.WorldPosition;
        }

        // The length is taken between the drawn ends, which include any offsets.
        m_rulerLength = (m_arrowLineRenderer.m_end - m_arrowLineRenderer.m_start).magnitude;

        if (m_isMeasureDrawing)
        {
            // Once the measured length has changed by more than 0.01, the offset is rebuilt
            // outside edit mode. The new offset reaches the renderer on the next call, because the
            // renderer ends were already set above.
            if (Mathf.Abs(m_rulerLength - m_rulerLengthAtMeasureDrawing) > 0.01f)
            {
                m_rulerLengthAtMeasureDrawing = m_rulerLength;
                UpdateMeasureDrawing(false);
            }
        }

        // The label shows m_rulerLength in the cached unit.
        m_rulerLengthLabel = FormatMeasure(m_rulerLength);

        // set label and update transform
        gameObject.name = "ruler_" + m_rulerLengthLabel;
        m_arrowLineRenderer.SetLabel(m_rulerLengthLabel);
        m_arrowLineRenderer.Refresh();
    }


    /// <summary>
    /// Cached unit string; it stays null until the first FormatMeasure call.
    /// </summary>
    private static string m_unit = null;
    /// <summary>
    /// Global visibility flag shared by every ruler.
    /// </summary>
    private static bool m_showRulers = true;
    private static ManipulationsManager m_manipulationManager = null;
    private static GraphicsManager m_graphicsManager = null;
    /// <summary>
    /// Mode to restore when a ruler move ends; one value is shared by all rulers.
    /// </summary>
    private static ManipMode m_lastManipMode = ManipMode.Select;
    private static Camera m_camera = null;

    /// <summary>
    /// Registry of every live ruler by id. Create adds to it and Destroy removes from it.
    /// </summary>
    private static IdPool<HUDRuler> m_rulers = new IdPool<HUDRuler>();



    /// <summary>
    /// Describes one ruler end. Its position, approximate normal and measure-drawing offset are
    /// stored in the parent node's local space. Each world-space accessor treats them as world
    /// values when there is no node reference or it resolves to null.
    /// </summary>
    [System.Serializable]
    public class EndPointInfo
    {
        public NodeReference parentNodeRef;

        public Vector3 localPosition;
        public Vector3 measureDrawingLocalOffset;

        public CustomMeshCollider parentMeshCollider;
        /// <summary>
        /// Ids of -1 mean unset. UpdateNormals treats two ids as an edge and one as a single vertex
        /// of the parent mesh.
        /// </summary>
        public int vertexId1, vertexId2;

        /// <summary>
        /// Face normals near the point, in the node's local space, or null when no mesh data is
        /// known.
        /// </summary>
        public Vector3[] surfaceNormals;
        public Vector3 approxSurfaceNormal;



        public Vector3 WorldPosition
        {
            get
            {
                if (parentNodeRef != null && parentNodeRef.Node != null)
                {
                    return parentNodeRef.Node.Transform.TransformPoint(localPosition);
                }
                else
                {
                    return localPosition;
                }
            }
        }


        public Vector3 WorldApproxSurfaceNormal
        {
            get
            {
                if (parentNodeRef != null && parentNodeRef.Node != null)
                {
                    return parentNodeRef.Node.Transform.TransformDirection(approxSurfaceNormal);
                }
                else
                {
                    return approxSurfaceNormal;
                }
            }
        }
        public Vector3 GetWorldSurfaceNormal(int i)
        {
            // A missing array or an index at or past the end gives a zero vector instead of
            // throwing.
            if (surfaceNormals != null && i < surfaceNormals.Length)
            {
                if (parentNodeRef != null && parentNodeRef.Node != null)
                {
                    return parentNodeRef.Node.Transform.TransformDirection(surfaceNormals[i]);
                }
                else
                {
                    return surfaceNormals[i];
                }
            }
            else
            {
                return Vector3.zero;
            }
        }



        public Vector3 WorldMeasureDrawingOffset
        {
            get
            {
                if (parentNodeRef != null && parentNodeRef.Node != null)
                {
                    // TransformDirection applies the node's rotation but not its position or
                    // scale.
                    return parentNodeRef.Node.Transform.TransformDirection(measureDrawingLocalOffset);
                }
                else
                {
                    return measureDrawingLocalOffset;
                }
            }
            set
            {
                if (parentNodeRef != null && parentNodeRef.Node != null)
                {
                    // Storing through the inverse rotation keeps the offset fixed relative to the
                    // node as it turns.
                    measureDrawingLocalOffset = parentNodeRef.Node.Transform.InverseTransformDirection(value);
                }
                else
                {
                    measureDrawingLocalOffset = value;
                }
            }
        }


        public EndPointInfo()
        {
            parentNodeRef = null;
            localPosition = Vector3.zero;
            measureDrawingLocalOffset = Vector3.zero;

            parentMeshCollider = null;
            // -1 marks no vertex, which UpdateNormals reads as no mesh data.
            vertexId1 = -1;
            vertexId2 = -1;

            surfaceNormals = null;
            approxSurfaceNormal = Vector3.zero;
        }

        /// <summary>
        /// Finds face normals around the endpoint from the parent mesh, drops near-duplicates, and
        /// replaces approxSurfaceNormal with their normalized sum.
        /// </summary>
        public void UpdateNormals()
        {
            if (parentMeshCollider != null)
            {
                if (vertexId1 >= 0 && vertexId2 >= 0)
                {
                    int[] triangles1 = null, triangles2 = null;
                    MeshUtils.FindVertexNeighbouringTriangles(parentMeshCollider.Indices, parentMeshCollider.Vertices, vertexId1, out triangles1);
                    MeshUtils.FindVertexNeighbouringTriangles(parentMeshCollider.Indices, parentMeshCollider.Vertices, vertexId2, out triangles2);

                    // Only triangles that contain both vertices are kept, which for an edge are
                    // the faces on either side of it.
                    if (triangles1 != null && triangles2 != null)
                    {
                        List<int> commonTriangles = new List<int>();
                        for (int i = 0; i < triangles1.Length; i++)
                        {
                            int t1 = triangles1[i];
                            for (int j = 0; j < triangles2.Length; j++)
                            {
                                int t2 = triangles2[j];
                                if (t1 == t2)
                                {
                                    commonTriangles.Add(t1);
                                    // The break adds each triangle of the first list at most once.
                                    break;
                                }
                            }
                        }

                        MeshUtils.GetTrianglesFaceNormals(parentMeshCollider.Indices, parentMeshCollider.Vertices, commonTriangles.ToArray(), out surfaceNormals);
                    }
                }
                else if (vertexId1 >= 0)
                {
                    int[] triangles1 = null;
                    MeshUtils.FindVertexNeighbouringTriangles(parentMeshCollider.Indices, parentMeshCollider.Vertices, vertexId1, out triangles1);

                    // A single vertex uses every triangle around it.
                    MeshUtils.GetTrianglesFaceNormals(parentMeshCollider.Indices, parentMeshCollider.Vertices, triangles1, out surfaceNormals);
                }
                else
                {
                    surfaceNormals = null;
                }
            }
            else
            {
                surfaceNormals = null;
            }


            if (surfaceNormals != null && surfaceNormals.Length > 0)
            {
                // erease doubles
                List<Vector3> normalsDumpList = new List<Vector3>();
                for (int i = 0; i < surfaceNormals.Length; i++)
                {
                    Vector3 n = surfaceNormals[i];

                    bool duplicate = false;
                    for (int j = 0; j < normalsDumpList.Count; j++)
                    {
                        Vector3 n0 = normalsDumpList[j];

                        // A normal within dot1degEpsilon of one already kept is treated as a
                        // duplicate, so the first normal of each group survives.
                        if (Vector3.Dot(n, n0) >= 1f - dot1degEpsilon)
                        {
                            duplicate = true;
                            break;
                        }
                    }

                    if (!duplicate)
                    {
                        normalsDumpList.Add(n);
                    }
                }
                if (normalsDumpList.Count > 0)
                {
                    surfaceNormals = normalsDumpList.ToArray();
                }

                // Approx normal (if no other option)
                approxSurfaceNormal = Vector3.zero;
                // The approximate normal is the normalized sum of the distinct normals. Example:
                // (0,1,0) and (0,0,1) give about (0,0.707,0.707). When no face normal was found,
                // the previous approxSurfaceNormal is kept.
                for (int i = 0; i < surfaceNormals.Length; i++)
                {
                    approxSurfaceNormal += surfaceNormals[i];
                }
                approxSurfaceNormal.Normalize();
            }
        }
    }
}
