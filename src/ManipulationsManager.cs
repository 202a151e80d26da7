/*
 * Turns cursor and keyboard input into picking, selection, dragging, cloning and the editing tools
 * of a 3D scene, as a single MonoBehaviour. Each frame, Update casts a ray from the cursor into
 * m_currentHoveredInfo. It copies that into m_pickInfo on a left press, and it acts on held-button
 * and release events according to the current ManipMode. Changes to the scene are issued as
 * commands through CommandManager. BlockCommandsAlteringScene is raised while drags, clones,
 * square selections and rulers are in progress. Setting ManipMode runs the old mode's End step and
 * then the new mode's Begin step. Awake must run before Start, because Awake creates the gizmos
 * and pick records and Start resolves the other managers and the input listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Turnover;
using LORREDOR.Displayer.UI;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;

using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Managers/Manipulations manager")]

public class ManipulationsManager
    : MonoBehaviour
{
    /// <summary>
    /// Layers hit by the cursor ray every frame. UpdatePicking adds m_snapColliderLayer only while
    /// snapping is on and either a drag or snap-collider picking is active. UpdateThickPicking's
    /// sphere cast uses this mask alone.
    /// </summary>
    public LayerMask m_pickableLayer;
    public LayerMask m_snapColliderLayer;
    /// <summary>
    /// Degrees of rotation per pixel of mouse travel during a rotate drag, with the sign flipped in
    /// UpdateDragRotation. With 0.5, moving 40 pixels from the press point gives -20 degrees before
    /// snapping.
    /// </summary>
    public float m_dragRotationSensitivity = 0.5f;
    /// <summary>
    /// Snap step in degrees for SnapDragRotationAngle. The reference's absolute heading plus the
    /// drag angle is rounded to a multiple of this step, so with 5 an absolute 12.4 becomes 10.
    /// </summary>
    public float m_dragRotationAngleSnapStep = 5f;
    /// <summary>
    /// Scale change per pixel of vertical travel, computed as factor = 1 + 0.01 * dy. Moving 50
    /// pixels up gives 1.5. Moving 100 pixels down gives 0, which is the clamp floor.
    /// UpdatePushPull also uses it for uniform push.
    /// </summary>
    public float m_dragUniformScaleSensitivity = 0.01f;
    public float m_dragPushPullSensitivity = 0.01f;
    /// <summary>
    /// Screen position of the current left press. The drag threshold, the rotation angle, the scale
    /// factor, the uniform push and the square-selection rectangle are all measured from it. It is
    /// meaningful only while m_isOnMouseLeftButtonDownPosValid is set.
    /// </summary>
    private Vector3 m_onMouseLeftButtonDownPos = Vector3.zero;
    public int m_pickablesCleanUpMaxGCtimeTicks = 20000;
    /// <summary>
    /// Each prefab is instantiated once in Awake, and its gizmo is then fetched through that gizmo
    /// type's static GetInstance. A prefab that does not produce the instance leaves the field null
    /// and only logs an error.
    /// </summary>
    public GameObject m_pushPullGizmoPrefab;
    public GameObject m_moveGizmoPrefab;
    public GameObject m_rotateGizmoPrefab;
    public GameObject m_alignGizmoPrefab;
    public GameObject m_spacingGizmoPrefab;

    public Color m_selectionDefaultColor = new Color(1.0f, 1.0f, 1.0f);
    public Color m_selectionChildrenColor = new Color(0.75f, 0.75f, 0.75f);
    public Color m_selectionGroupColor = Color.red;
    public Color m_selectionGroupChildColor = new Color(0.75f, 0.0f, 0.0f);

    /// <summary>
    /// Seconds within which the double-click selection root is kept. Update clears
    /// m_lastDoubleClickSelectionRoot once this long has passed since the last release, unless a
    /// double click was just registered.
    /// </summary>
    public float m_doubleClickDelay = 0.5f;
    // for mesh's surface snapping
    public float m_thickPickingSnapWorldThreshold = 0.1f;
    /// <summary>
    /// Snap radius in pixels. UpdateThickPicking converts it into a world distance at the hit
    /// depth. Plane drags and ruler axis snapping convert it per axis through
    /// WorldSnapThresholdAtPoint.
    /// </summary>
    public float m_thickPickingSnapPixelThreshold = 10.0f;

    /// <summary>
    /// Pixel distance within which a new zone point is pulled onto the x or z coordinate of an
    /// existing zone point.
    /// </summary>
    public float m_zonePixelSnapThreshold = 10.0f;

    /// <summary>
    /// Full arrow-key move speed, in world units per second along the reference node's local
    /// directions. It is reached after m_dragMoveArrowKeyAccDuration seconds. With 1 and 2, the
    /// speed after half a second is Lerp(0, 1, 0.25) = 0.25.
    /// </summary>
    public float m_dragMoveArrowKeySensitivity = 1.0f;
    public float m_dragMoveArrowKeyAccDuration = 2.0f;

    /// <summary>
    /// Hit result of this frame's cursor ray cast in UpdatePicking. It is overwritten every frame.
    /// </summary>
    private CustomRaycastHit m_hitInfo;
    private GuidelineCameraController m_cameraController;
    private Camera m_camera;
    /// <summary>
    /// m_currentHoveredInfo is rewritten every frame from the cursor ray. m_pickInfo is a copy of
    /// it taken on left press and reset on release. m_lastPickInfo keeps the previous press's pick
    /// after release. All three are allocated in Awake and are filled through Set and Reset instead
    /// of being replaced.
    /// </summary>
    private PickInfo m_pickInfo;
    private PickInfo m_lastPickInfo;
    private PickInfo m_currentHoveredInfo;

    private InputController m_inputController;
    /// <summary>
    /// Created in Start. It listens to the default input mode plus the zoneCreation and
    /// noteCreation modes, so the zone and note events are still reported while those modes are
    /// active.
    /// </summary>
    private InputEventListener m_inputEventListener;
    /// <summary>
    /// Input mode in which left presses and releases are treated as selection and drag gestures.
    /// Zone, note and modify-item modes switch away from it and back.
    /// </summary>
    private string m_defaultInputModeName = "default";

    private ILocalizer _localizer;
    private IActivityLogger _activityLogger;

    /// <summary>
    /// Output of UpdateThickPicking: the snapped point, its normal, node and mesh collider, and two
    /// vertex ids, which are -1 when no snap to mesh vertices was made. These fields are recomputed
    /// only in Ruler and PutToScale modes, and they feed the ruler start and end.
    /// </summary>
    private Vector3 m_thickPickingSnapPoint = Vector3.zero;
    private Vector3 m_thickPickingSnapNormal = Vector3.zero;
    private Node m_thickPickedNode;
    private CustomMeshCollider m_thickPickedMeshCollider;
    private int m_thickPickingSnapVertexId1 = -1;
    private int m_thickPickingSnapVertexId2 = -1;

    private ModifiableItem m_currentModifiedItem;

    /// <summary>
    /// Returns the first instance that ran Awake. It is registered before the camera checks, so a
    /// manager that then disabled itself is still returned.
    /// </summary>
    public static ManipulationsManager GetInstance()
    {
        return m_instance;
    }
    /// <summary>
    /// Item being edited in ModifyItem mode. It must be set before switching to that mode, because
    /// BeginModifyItem reads it, and EndModifyItem sets it back to null. Assigning over a held item
    /// only logs a warning and replaces it.
    /// </summary>
    public ModifiableItem CurrentModifiedItem
    {
        get { return m_currentModifiedItem; }
        set 
        {
            if (m_currentModifiedItem != null)
            {
                UnityEngine.Debug.LogWarning("Overriding current modifiable item, might be breaking an operation in progresss");
            }
            m_currentModifiedItem = value; 
        }
    }

    /// <summary>
    /// Selection roots, allocated in Awake. A composite part is stored as its outermost composite
    /// root. A node that already has a selected ancestor is marked selected but is not stored.
    /// </summary>
    private List<Node> m_selectedNodes;
    public Vector3 ThickPickingSnapPoint
    {
        get { return m_thickPickingSnapPoint; }
    }
    public Node ThickPickedNode
    {
        get { return m_thickPickedNode; }
    }
    public DragableNode DragReferenceNode
    {
        get { return m_dragReferenceNode; }
    }

    private ManipMode m_currentManipMode = ManipMode.Select;
    /// <summary>
    /// The setter disables every camera mode first, even when the change is then refused. While a
    /// drag runs the mode cannot change. Otherwise the old mode's End step and the new mode's Begin
    /// step run in that order, and assigning the current mode runs neither.
    /// </summary>
    public ManipMode ManipMode
    {
        get { return m_currentManipMode; }
        set
        {
            m_cameraController.DisableAllCameraModes();

            if (m_enableDrag)
                return;
            if (value != m_currentManipMode)
            {
                EndManipMode(m_currentManipMode);
                m_currentManipMode = value;
                BeginManipMode(m_currentManipMode);
            }
        }
    }
    /// <summary>
    /// Set on press and cleared on release. If a held button is seen without a recorded press,
    /// Update takes the press position from the cursor at that moment.
    /// </summary>
    private bool m_isOnMouseLeftButtonDownPosValid = false;
    public float ThickPickingSnapPixelThreshold
    {
        get { return m_thickPickingSnapPixelThreshold; }
    }

    /// <summary>
    /// Frame of the drag reference, captured when a drag or clone starts: its position (its center
    /// for rotation) and its right, up and forward axes. Plane drags, axis snapping and rotation
    /// snapping measure against this fixed frame, not the moving transform.
    /// </summary>
    private Vector3 m_dragReferenceWorldPosition = Vector3.zero;
    private Vector3 m_dragReferenceRightAxis = Vector3.zero;
    private Vector3 m_dragReferenceUpAxis = Vector3.zero;
    private Vector3 m_dragReferenceForwardAxis = Vector3.zero;
    /// <summary>
    /// Cleared by UpdateDragMove when the cursor is over no collider. EndDragMove then only ends
    /// the drags and issues no drop command.
    /// </summary>
    private bool m_dragLocationValid = true;
    /// <summary>
    /// True while a mouse or arrow-key drag is running. While it is set, the ManipMode setter
    /// refuses changes and CheckSelection leaves an already selected pick alone.
    /// </summary>
    private bool m_enableDrag = false;

    private Pickable m_dragReferencePickable = null;
    /// <summary>
    /// Setting the pickable also resolves m_dragReferenceNode. A composite part resolves to its
    /// outermost composite root. Otherwise, or when no root is found, it resolves to the pickable's
    /// node if that node is a DragableNode. Null leaves both fields null.
    /// </summary>
    private Pickable DragReferencePickable
    {
        set
        {
            m_dragReferencePickable = value;
            m_dragReferenceNode = null;
            if (m_dragReferencePickable != null)
            {
                Item item = m_dragReferencePickable.Node as Item;
                if (item != null && item.Model.IsCompositePart)
                {
                    m_dragReferenceNode = FindCompositeRoot(item);
                }
                if (m_dragReferenceNode == null)
                {
                    m_dragReferenceNode = m_dragReferencePickable.Node as DragableNode;
                }
            }
        }
    }

    private DragableNode m_dragReferenceNode = null;
    /// <summary>
    /// m_dragRotationAngle is the raw angle from mouse travel. m_dragRotationSnapAngle is the angle
    /// actually applied and committed. m_dragRotationLastAngle holds the previous frame's raw
    /// angle, so snapping is skipped when the raw angle did not change.
    /// </summary>
    private float m_dragRotationAngle = 0.0f;
    private float m_dragRotationSnapAngle = 0.0f;
    private float m_dragRotationLastAngle = 0.0f;

    /// <summary>
    /// Last uniform scale factor computed during a scale drag. EndDragUniformScale commits it.
    /// </summary>
    private float m_dragUniformScaleFactor = 1f;

    /// <summary>
    /// Set while the drag reference sits on a snap collider. When the drag moves back onto a plain
    /// surface, the cursor pixel offset is cleared once.
    /// </summary>
    private bool m_dragReferenceWasOnSnapCollider = false;

    /// <summary>
    /// Arrow-key drag state. The flag keeps the keyboard drag alive between frames, and the start
    /// time drives the speed ramp.
    /// </summary>
    private bool m_isDragMoveArrowKeyEnabled = false;
    private float m_dragMoveArrowKeyStartTime = 0.0f;

    /// <summary>
    /// Clone-while-dragging state. m_selectionIsCloned marks live clones and m_clonedSelection
    /// holds their roots. m_onCloneSelection and m_onCloneDragReferencePickable keep the original
    /// selection and drag reference, so DeleteSelectionClone can restore them.
    /// </summary>
    private bool m_selectionIsCloned = false;
    private Pickable m_onCloneDragReferencePickable = null;
    private List<NodeReference> m_onCloneSelection = null;
    private List<NodeReference> m_clonedSelection = null;

    /// <summary>
    /// Returns the live list that this manager changes. SelectedNodesCopy gives a snapshot that can
    /// be iterated while the selection changes.
    /// </summary>
    public List<Node> SelectedNodes
    {
        get { return m_selectedNodes; }
    }

    public List<Node> SelectedNodesCopy
    {
        get { return new List<Node>(m_selectedNodes); }
    }

    /// <summary>
    /// Builds a new list of references to the selected nodes, in selection order.
    /// </summary>
    public List<NodeReference> SelectedNodeRefs
    {
        get
        {
            List<NodeReference> list = new List<NodeReference>();
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                list.Add(m_selectedNodes[i].Reference);
            }
            return list;
        }
    }

    /// <summary>
    /// m_inSquareSelectionBox records which nodes are currently inside the rectangle.
    /// UpdateSquareSelection uses it to remove nodes that leave the rectangle again.
    /// </summary>
    private bool m_enableSquareSelection = false;
    private List<Node> m_inSquareSelectionBox;

    public Pickable GetPickInfoPickable()
    {
        return m_pickInfo.pickable;
    }

    public PickInfo GetLastPickInfo()
    {
        return m_lastPickInfo;
    }

    public PickInfo GetPickInfo()
    {
        return m_pickInfo;
    }

    /// <summary>
    /// Updates the held instance through Set instead of replacing it, so any reference obtained
    /// earlier from GetPickInfo still points at this manager's record.
    /// </summary>
    public void SetPickInfo(PickInfo pickInfo)
    {
        m_pickInfo.Set(pickInfo);
    }

    public void SetLastPickInfo(PickInfo pickInfo)
    {
        m_lastPickInfo.Set(pickInfo);
    }

    /// <summary>
    /// Returns true only when a collider is under the cursor. In that case it fills the caller's
    /// PickInfo, allocating one when null was passed. Otherwise the argument is left untouched.
    /// </summary>
    public bool HasHoveredPoint(ref PickInfo pickInfo)
    {
        if (m_currentHoveredInfo.collider != null)
        {
            if (pickInfo == null)
            {
                pickInfo = new PickInfo(m_currentHoveredInfo);
            }
            else
            {
                pickInfo.Set(m_currentHoveredInfo);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live hover record that UpdatePicking rewrites every frame, not a copy.
    /// </summary>
    public PickInfo GetMouseHoverPickInfo()
    {
        return m_currentHoveredInfo;
    }

    /// <summary>
    /// Resolved in Start through each manager's GetInstance.
    /// </summary>
    private CommandManager m_commandManager;
    private GUIManager m_guiManager;
    private GraphicsManager m_graphicsManager;
    private SnapManager m_snapManager;
    private CollisionManager m_collisionManager;

    /// <summary>
    /// The push origin and direction are latched from the press pick on the first UpdatePushPull of
    /// a gesture. The latch is reset by a release on the gizmo or by EndPushPull.
    /// </summary>
    private bool m_updatingPushPull = false;
    private Vector3 m_pushPullOrigin = Vector3.zero;
    private Vector3 m_pushPullDirection = Vector3.zero;
    private PushPullGizmo m_pushPullGizmo;

    private MoveGizmo m_moveGizmo;

    private RotateGizmo m_rotateGizmo;

    private AlignGizmo m_alignGizmo;

    private SpacingGizmo m_spacingGizmo;

    /// <summary>
    /// Tool returned by PutToScaleTool.Activate in BeginPutToScale, and released in EndPutToScale.
    /// </summary>
    private PutToScaleTool m_putToScaleTool;
    
    [InjectAttribute, UsedImplicitly]
    void Init(ILocalizer localizer, IActivityLogger activityLogger)
    {
        _localizer = localizer;
        _activityLogger = activityLogger;
    }

    /// <summary>
    /// Teardown for the mode being left. Select and Scale have no case and do nothing.
    /// </summary>
    private void EndManipMode(ManipMode manipMode)
    {
        switch (manipMode)
        {
            case ManipMode.Move:
                EndMove();
                break;
            case ManipMode.PushPull:
                EndPushPull();
                break;
            case ManipMode.Zone:
                EndZoneCreation();
                break;
            case ManipMode.Note:
                EndNote();
                break;
            case ManipMode.Align:
                EndAlign();
                break;
            case ManipMode.Spacing:
                EndSpacing();
                break;
            case ManipMode.Ruler:
                EndRulerMeasure();
                break;
            case ManipMode.MoveRuler:
                EndMoveRuler();
                break;
            case ManipMode.ModifyItem:
                EndModifyItem();
                break;
            case ManipMode.PutToScale:
                EndPutToScale();
                break;
            case ManipMode.Rotate:
                EndRotate();
                break;
        }
    }

    /// <summary>
    /// Setup for the mode being entered. Ruler has no case because BeginRulerMeasure runs on each
    /// left press instead. Select calls this again after a successful selection, so the current
    /// mode's setup reruns.
    /// </summary>
    private void BeginManipMode(ManipMode manipMode)
    {
        switch (manipMode)
        {
            case ManipMode.Move:
                BeginMove();
                break;
            case ManipMode.PushPull:
                BeginPushPull();
                break;
            case ManipMode.Zone:
                BeginZoneCreation();
                break;
            case ManipMode.Note:
                BeginNote();
                break;
            case ManipMode.Align:
                BeginAlign();
                break;
            case ManipMode.Spacing:
                BeginSpacing();
                break;
            case ManipMode.MoveRuler:
                BeginMoveRuler();
                break;
            case ManipMode.ModifyItem:
                BeginModifyItem();
                break;
            case ManipMode.PutToScale:
                BeginPutToScale();
                break;
            case ManipMode.Rotate:
                BeginRotate();
                break;
        }
    }

    private bool m_enableSnapColliderPicking = false;
    /// <summary>
    /// When true and snapping is on, the cursor ray also hits snap colliders outside of drags.
    /// </summary>
    public bool EnableSnapColliderPicking
    {
        get { return m_enableSnapColliderPicking; }
        set { m_enableSnapColliderPicking = value; }
    }
    public bool IsDragEnabled
    {
        get { return m_enableDrag; }
    }

    /// <summary>
    /// Selection-changed callbacks receive the live selection list, not a copy.
    /// </summary>
    private Action<List<Node>> m_onSelectionChangedCallback;
    public void AddOnSelectionChangedCallback(Action<List<Node>> callback)
    {
        if (m_onSelectionChangedCallback != null)
        {
            m_onSelectionChangedCallback += callback;
        }
        else
        {
            m_onSelectionChangedCallback = callback;
        }
    }

    public void RemoveOnSelectionChangedCallback(Action<List<Node>> callback)
    {
        if (m_onSelectionChangedCallback != null)
        {
            m_onSelectionChangedCallback -= callback;
        }
    }

    /// <summary>
    /// Invoked by Select after a successful selection, with the composite root when the node is a
    /// composite part, and with null when the selection was cleared.
    /// </summary>
    private Action<Node> m_onSelectCallback;
    public void AddOnSelectCallback(Action<Node> callback)
    {
        if (m_onSelectCallback != null)
        {
            m_onSelectCallback += callback;
        }
        else
        {
            m_onSelectCallback = callback;
        }
    }

    public void RemoveOnSelectCallback(Action<Node> callback)
    {
        if (m_onSelectCallback != null)
        {
            m_onSelectCallback -= callback;
        }
    }

    private static ManipulationsManager m_instance = null;

    /// <summary>
    /// Enforces a single instance: a second one destroys its own component and returns. If the
    /// camera controller or its camera is missing, the manager disables itself before the pick
    /// records, the selection list and the gizmos are created. Each gizmo prefab is instantiated
    /// here, and a missing gizmo is only logged.
    /// </summary>
    public void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Manipulations manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        Logger.Log("Manipulations manager initialized\n", Logger.DebugMask.MANIPS);

        // The explicit cast throws if the main camera controller is not a
        // GuidelineCameraController.
        m_cameraController = (GuidelineCameraController)CameraController.Main;
        if (m_cameraController != null)
        {
            m_camera = m_cameraController.Camera;
            if (m_camera == null)
            {
                Logger.Log("Unable to find camera! Disabling manipulations manager.\n");
                enabled = false;
                return;
            }
        }
        else
        {
            Logger.Log("Unable to find camera controller! Disabling manipulations manager.\n");
            enabled = false;
            return;
        }

        m_currentHoveredInfo = new PickInfo();
        m_pickInfo = new PickInfo();
        m_lastPickInfo = new PickInfo();

        m_selectedNodes = new List<Node>();

        if (m_pushPullGizmoPrefab != null)
        {
            Instantiate(m_pushPullGizmoPrefab);
            m_pushPullGizmo = PushPullGizmo.GetInstance();
        }
        if (m_pushPullGizmo == null)
        {
            Logger.LogError("Push Pull gizmo is undefined!\n");
        }

        if (m_moveGizmoPrefab != null)
        {
            Instantiate(m_moveGizmoPrefab);
            m_moveGizmo = MoveGizmo.GetInstance();
        }
        if (m_moveGizmo == null)
        {
            Logger.LogError("Move gizmo is undefined!\n");
        }

        if (m_rotateGizmoPrefab != null)
        {
            Instantiate(m_rotateGizmoPrefab);
            m_rotateGizmo = RotateGizmo.GetInstance();
        }
        if (m_rotateGizmo == null)
        {
            Logger.LogError("Rotate gizmo is undefined!\n");
        }

        if (m_alignGizmoPrefab != null)
        {
            Instantiate(m_alignGizmoPrefab);
            m_alignGizmo = AlignGizmo.GetInstance();
        }
        if (m_alignGizmo == null)
        {
            Logger.LogError("Align gizmo is undefined!\n");
        }

        if (m_spacingGizmoPrefab != null)
        {
            Instantiate(m_spacingGizmoPrefab);
            m_spacingGizmo = SpacingGizmo.GetInstance();
        }
        if (m_spacingGizmo == null)
        {
            Logger.LogError("Spacing gizmo is undefined!\n");
        }

        m_clonedSelection = new List<NodeReference>();
        
        // The validator is constructed with this manager and is not kept in a field here.
        new MultiVariantItemSelectionValidator(this);
    }

    public void Start()
    {
        m_commandManager = CommandManager.GetInstance();
        m_guiManager = GUIManager.GetInstance();
        m_graphicsManager = GraphicsManager.GetInstance();
        m_snapManager = SnapManager.GetInstance();
        m_collisionManager = CollisionManager.GetInstance();

        m_inputController = InputController.Main;
        m_inputEventListener = new InputEventListener(m_inputController, "default");
        m_inputEventListener.AddInputModeToListen("zoneCreation");
        m_inputEventListener.AddInputModeToListen("noteCreation");
    }

    public void DeleteSelectedItems(bool deleteChildren)
    {
        if (m_selectedNodes.Count > 0)
        {
            ManipMode oldManipMode = ManipMode;
            ManipMode = ManipMode.Select;
            m_commandManager.SetCommand<DeleteCommand>(deleteChildren);
            ManipMode = oldManipMode;
        }
    }

    private Item FindCompositeRoot(Item item)
    {
        Composite3dItem compositeRoot = item.Model.CompositeRootNode as Composite3dItem;
        if (compositeRoot != null && compositeRoot.Model.IsCompositePart)
        {
            return FindCompositeRoot(compositeRoot);
        }
        return compositeRoot;
    }

    private Node FindSelectedRoot(Node item)
    {
        if (SelectedNodes.Contains(item))
            return item;
        Node parent = item.Parent;
        if (parent != null && !SelectedNodes.Contains(parent))
        {
            return FindSelectedRoot(parent);
        }
        return parent;
    }

    public bool SelectNodeFirstNodeObjects(Node node)
    {
        bool selectionChanged = false;
        if ((node.NodeObjects.Count == 0) || (!node.IsVisible && (node.VisibilityCounter > 0)))
        {
            List<Node> children = node.Children;
            if (children.Count > 0)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    selectionChanged |= SelectNodeFirstNodeObjects(children[i]);
                }
            }
        }
        else
        {
            Pickable pickable = node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allVisibleMask) as Pickable;
            if (pickable != null)
            {
                if (!pickable.Selected)
                    pickable.Select();
                selectionChanged = pickable.Selected;
            }
        }
        return selectionChanged;
    }

    private void UnSelectNodeFirstNodeObjects(Node node)
    {
        if ((node.NodeObjects.Count == 0) || (!node.IsVisible && (node.VisibilityCounter > 0)))
        {
            List<Node> children = node.Children;
            if (children.Count > 0)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    UnSelectNodeFirstNodeObjects(children[i]);
                }
            }
        }
        else
        {
            Pickable pickable = node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null && pickable.Selected)
            {
                pickable.Unselect();
            }
        }
    }

    public bool AddToSelection(Node node)
    {
        Item item = node as Item;
        if (item != null && item.Model.IsCompositePart)
        {
            item = FindCompositeRoot(item);
            Logger.Log("AddToSelection item : " + node.m_id + " composite root : " + item.m_id + "\n", Logger.DebugMask.MANIPS);
            node = item;
        }

        if (item == null || item.Model.IsLocked || item.m_id < 0)
        {
            return false;
        }
        if (!m_selectedNodes.Contains(node))
        {
            if (!SelectNodeFirstNodeObjects(node))
            {
                m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
                return false;
            }
            if (!IsNodeInSelectionHierarchy(node))
            {
                Logger.Log("Add to selection : " + node.m_id + "\n", node,Logger.DebugMask.MANIPS);
                m_selectedNodes.Add(node);
                m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
            }
            return true;
        }
        return false;
    }

    public void RemoveFromSelection(Node node)
    {
        if (node == null)
            return;

        Item item = node as Item;
        if (item != null && item.Model.IsCompositePart)
        {
            item = FindCompositeRoot(item);
            Logger.Log("RemoveFromSelection item : " + node.m_id + " composite root : " + item.m_id + "\n", Logger.DebugMask.MANIPS);
            node = item;
        }

        List<NodeReference> nodesToRemove = new List<NodeReference>();
        // A grouped node takes its whole group with it: every member that is a selection root is
        // removed and unmarked. The callback fires once, and only if something was removed.
        if (node.IsInGroup)
        {
            nodesToRemove.AddRange(node.GroupNodeRefs);
        }
        else
        {
            nodesToRemove.Add(node.Reference);
        }

        bool selectionChanged = false;
        foreach (NodeReference nodeRef in nodesToRemove)
        {
            node = nodeRef.Node;

            if (m_selectedNodes.Contains(node))
            {
                Logger.Log("Remove from selection node : " + node.m_id + "\n", node,Logger.DebugMask.MANIPS);
                m_selectedNodes.Remove(node);
                UnSelectNodeFirstNodeObjects(node);
                selectionChanged = true;
            }
        }

        if (selectionChanged)
        {
            m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
        }
    }

    public bool IsNodeSelected(Node node)
    {
        return m_selectedNodes.Contains(node);
    }

    public bool IsNodeInSelectionHierarchy(Node node)
    {
        if (node == null)
        {
            return false;
        }

        if (m_selectedNodes.Contains(node))
        {
            return true;
        }

        return node.Parent != null ? IsNodeInSelectionHierarchy(node.Parent) : false;
    }

    public void Select(Node node)
    {
        if (m_selectedNodes.Count > 0)
        {
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                Node selectedNode = m_selectedNodes[i];
                UnSelectNodeFirstNodeObjects(selectedNode);
            }
            Logger.Log("Clear selection\n", Logger.DebugMask.MANIPS);
            m_selectedNodes.Clear();
        }

        // Clearing with null counts as a success, so the mode setup and the select callback still
        // run.
        bool success = node == null;
        if (node != null)
        {
            success = AddToSelection(node);
        }
        else
        {
            m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
        }

        if (success)
        {
            BeginManipMode(m_currentManipMode);
            if (m_onSelectCallback != null)
            {
                Item item = node as Item;
                if (item != null && item.Model.IsCompositePart)
                {
                    node = item.Model.CompositeRootNode;
                }

                m_onSelectCallback(node);
            }
        }
    }

    private void HandlePickable()
    {
        m_currentHoveredInfo.pickable = m_currentHoveredInfo.collider.GetComponent<Pickable>();
        if (m_currentHoveredInfo.pickable == null)
        {
            m_currentHoveredInfo.pickableCollider = m_currentHoveredInfo.collider.GetComponent<PickableCollider>();
            if (m_currentHoveredInfo.pickableCollider != null)
            {
                m_currentHoveredInfo.pickable = m_currentHoveredInfo.pickableCollider.Node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            }
            else
            {
                Logger.LogError("Picked collider is in Pickable layer : " + LayerMask.LayerToName(m_currentHoveredInfo.collider.gameObject.layer)
                       + " but no Pickable component is attached : " + m_currentHoveredInfo.collider.name + "\n", m_currentHoveredInfo.collider);
            }
        }
        m_currentHoveredInfo.snapable = m_currentHoveredInfo.collider.GetComponent<Snapable>();
    }

    private void HandleSnapCollider()
    {
        m_currentHoveredInfo.snapCollider = m_currentHoveredInfo.collider.GetComponent<SnapCollider>();
        if (m_currentHoveredInfo.snapCollider == null)
        {
            Logger.LogError("Picked collider is in SnapCollider layer but no SnapCollider component is attached : " + m_currentHoveredInfo.collider.name + "\n", m_currentHoveredInfo.collider);
        }
    }

    private void HandleManipGizmo()
    {
        m_currentHoveredInfo.manipGizmo = m_currentHoveredInfo.collider.GetComponent<ManipGizmo>();
    }

    private void UpdateThickPicking()
    {
        m_thickPickedNode = null;
        m_thickPickedMeshCollider = null;
        m_thickPickingSnapVertexId1 = -1;
        m_thickPickingSnapVertexId2 = -1;
        if (m_snapManager.IsSnapEnabled)
        {
            Vector3 mousePosition = UIMainController.Instance.Cursor.MousePosition;
            Vector3 snapPoint = Vector3.zero;
            float depth = -1f;
            CustomRaycastHit hitInfo;
            if (m_currentHoveredInfo.collider != null && m_collisionManager.SphereCast(m_camera.ScreenPointToRay(mousePosition), m_thickPickingSnapWorldThreshold, out hitInfo, float.PositiveInfinity, m_pickableLayer))
            {
                CustomCollider hitCollider = hitInfo.collider;
                if (hitCollider != null)
                {
                    Snapable snapable = hitInfo.collider.GetComponent<Snapable>();
                    if (snapable != null)
                    {
                        // If the sphere hit the Snapable the ray already hovers, or the sphere's
                        // point is NaN, the exact ray pick is used. Otherwise the point is taken
                        // on the cursor ray at the sphere hit's camera depth.
                        if (m_currentHoveredInfo.snapable == snapable || MiscUtils.IsNaN(hitInfo.point))
                        {
                            depth = Vector3.Dot(m_currentHoveredInfo.pickPoint - m_camera.transform.position, m_camera.transform.forward);
                            snapPoint = m_currentHoveredInfo.pickPoint;
                        }
                        else
                        {
                            depth = Vector3.Dot(hitInfo.point - m_camera.transform.position, m_camera.transform.forward);
                            snapPoint = m_camera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, depth));
                        }
                        // Recomputes the world radius for the next sphere cast as the world length
                        // of m_thickPickingSnapPixelThreshold pixels at this depth, so the radius
                        // follows the zoom. The very first cast uses the serialized value.
                        m_thickPickingSnapWorldThreshold = (
                            m_camera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, depth)) -
                            m_camera.ScreenToWorldPoint(new Vector3(0.0f, m_thickPickingSnapPixelThreshold, depth))
                        ).magnitude;

                        Pickable pickable = hitCollider.GetComponent<Pickable>();
                        if (pickable != null)
                        {
                            m_thickPickedNode = pickable.Node;
                        }

                        m_thickPickingSnapNormal = hitInfo.normal;
                        int snapVertexId1, snapVertexId2;
                        if (snapable.TrySnapThick(snapPoint, hitInfo.triangleIndex, out m_thickPickingSnapPoint, out snapVertexId1, out snapVertexId2))
                        {
                            CustomMeshCollider meshCollider = hitInfo.collider as CustomMeshCollider;
                            if (meshCollider != null)
                            {
                                m_thickPickedMeshCollider = meshCollider;
                                m_thickPickingSnapVertexId1 = snapVertexId1;
                                m_thickPickingSnapVertexId2 = snapVertexId2;
                            }
                        }
                    }
                }
            }
        }

        if (m_thickPickedNode == null)
        {
            // Fallback when no snap target was found: the raw hover point and normal, the hovered
            // collider as mesh collider if it is one, no vertex ids, and the hovered collider's
            // pickable node if it has one.
            m_thickPickingSnapPoint = m_currentHoveredInfo.pickPoint;
            m_thickPickingSnapNormal = m_currentHoveredInfo.pickNormal;
            m_thickPickedMeshCollider = m_currentHoveredInfo.collider as CustomMeshCollider;
            m_thickPickingSnapVertexId1 = -1;
            m_thickPickingSnapVertexId2 = -1;
            if (m_currentHoveredInfo.collider != null)
            {
                Pickable pickable = m_currentHoveredInfo.collider.GetComponent<Pickable>();
                if (pickable != null)
                {
                    m_thickPickedNode = pickable.Node;
                }
            }
            else
            {
                m_thickPickedNode = null;
            }
        }
    }

    private void UpdatePicking()
    {
        int collisionLayer = m_pickableLayer;

        if (m_snapManager.IsSnapEnabled)
        {
            // Snap colliders become hittable only while snapping is on and either a drag is
            // running or EnableSnapColliderPicking is set.
            if (m_enableDrag || m_enableSnapColliderPicking)
            {
                collisionLayer |= m_snapColliderLayer;
            }
        }

        var mousePosition = UIMainController.Instance.Cursor.MousePosition;
        if (m_collisionManager.RayCast(m_camera.ScreenPointToRay(mousePosition), out m_hitInfo, float.PositiveInfinity, collisionLayer, false))
        {
            // Component lookups run only when the hit collider changes. The point, normal and
            // triangle index below are refreshed every frame.
            if (m_currentHoveredInfo.collider != m_hitInfo.collider)
            {
                m_currentHoveredInfo.Reset();
                m_currentHoveredInfo.collider = m_hitInfo.collider;

                if (m_hitInfo.collider == null)
                {
                    Logger.LogError("collider is null\n");
                }

                int hitLayer = m_hitInfo.collider.gameObject.layer;
                // The hit's layer is tested as a bit against the pickable mask; for example, layer
                // 3 is tested as 1 << 3 = 8.
                if (((1 << hitLayer) & LayerDefines.allPickablesMask) != 0
                    || (hitLayer == LayerDefines.pickableCollider))
                {
                    HandlePickable();
                }
                else if (hitLayer == LayerDefines.snapCollider)
                {
                    HandleSnapCollider();
                }
                else if (hitLayer == LayerDefines.manipGizmo)
                {
                    HandleManipGizmo();
                }
            }
            m_currentHoveredInfo.pickPoint = m_hitInfo.point;
            m_currentHoveredInfo.pickNormal = m_hitInfo.normal;
            m_currentHoveredInfo.triangleIndex = m_hitInfo.triangleIndex;
        }
        else if (m_currentHoveredInfo.collider != null)
        {
            // With nothing hit, the hover record is reset once, and it stays empty until something
            // is hit again.
            m_currentHoveredInfo.Reset();
        }

        if (m_currentManipMode == ManipMode.Ruler || m_currentManipMode == ManipMode.PutToScale)
        {
            UpdateThickPicking();
        }
    }

    /// <summary>
    /// Pickable chosen by the last double click. Update forgets it after m_doubleClickDelay, and
    /// CheckSelection forgets it when empty space is clicked.
    /// </summary>
    private Pickable m_lastDoubleClickSelectionRoot = null;

    private void CheckDoubleClick()
    {
        if (Time.time - m_lastMouseLeftUpTime <= m_doubleClickDelay &&
            m_lastPickInfo.pickable == m_pickInfo.pickable)
        {
            Pickable selectionRoot = m_lastDoubleClickSelectionRoot;
            if (selectionRoot == null)
            {
                selectionRoot = m_pickInfo.pickable.GetSelectionRoot();
            }
            if (selectionRoot != null && selectionRoot.Node.Parent != null)
            {
                List<NodeObject> selectionRootSiblings = selectionRoot.Node.Parent.NodeObjects;
                for (int i = 0; i < selectionRootSiblings.Count; i++)
                {
                    Pickable selectable = selectionRootSiblings[i] as Pickable;
                    if (selectable != null && selectable != null && selectable.IsActive)
                    {
                        Logger.Log("Select on double click: " + selectable + "\n", selectable,Logger.DebugMask.MANIPS);
                        m_lastDoubleClickSelectionRoot = selectable;

                        m_doubleClicked = true; // prevent another selection command when SHIFT is release (after the command CloneSelectionCommand)

                        m_commandManager.SetCommand<SelectCommand>(selectable.Node);
                        break;
                    }
                }
            }
        }
        else
        {
            if (!m_pickInfo.pickable.Selected)
            {
                m_lastDoubleClickSelectionRoot = null;
            }
            m_commandManager.SetCommand<SelectCommand>(m_pickInfo.pickable.Node);
        }
    }

    /// <summary>
    /// Cleared at the start of CheckSelection. While it is set, Update does not expire the
    /// double-click root.
    /// </summary>
    private bool m_doubleClicked = false;
    private void CheckSelection()
    {
        Logger.Log("Check selection\n", Logger.DebugMask.MANIPS);
        m_doubleClicked = false;
        if (m_pickInfo.pickable != null && m_pickInfo.pickable.Node.m_id > -1)
        {
            if (m_inputEventListener.GetInputEvent("modifySelection"))
            {
                if (m_pickInfo.pickable.Selected)
                {
                    Node node = m_pickInfo.pickable.Node;
                    if (m_pickInfo.pickable.SelectedAsChild && !(m_pickInfo.pickable.Node as Item).Model.IsCompositePart)
                    {
                        node = FindSelectedRoot(m_pickInfo.pickable.Node);
                    }
                    m_commandManager.SetCommand<RemoveFromSelectionCommand>(node);
                }
                else
                {
                    m_commandManager.SetCommand<AddToSelectionCommand>(m_pickInfo.pickable.Node);
                }
            }
            else if ((m_enableDrag && !m_pickInfo.pickable.Selected) || !m_enableDrag)
            {
                m_commandManager.SetCommand<SelectCommand>(m_pickInfo.pickable.Node);
            }
        }
        else if (!m_inputEventListener.GetInputEvent("modifySelection"))
        {
            m_commandManager.SetCommand<SelectCommand>(Node.Nothing);
            m_lastDoubleClickSelectionRoot = null;
        }
    }

    public List<NodeReference> GetClonedSelection()
    {
        if (m_selectionIsCloned && m_clonedSelection.Count > 0)
        {
            return new List<NodeReference>(m_clonedSelection);
        }
        return null;
    }

    public List<NodeReference> GetOnCloneSelection()
    {
        if (m_onCloneSelection != null && m_onCloneSelection.Count > 0)
        {
            return new List<NodeReference>(m_onCloneSelection);
        }
        return null;
    }

    private void OnNodePreCloneRecursively(Node node)
    {
        node.OnPreClone();
        List<Node> allChildren = node.AllChildren;
        for (int i = 0; i < allChildren.Count; i++)
        {
            if (!allChildren[i].IsDeleted && !allChildren[i].IsAboutToBeDestroyed)
            {
                OnNodePreCloneRecursively(allChildren[i]);
            }
        }
    }

    private void BeginCloneSelection()
    {
        if (m_selectionIsCloned)
        {
            Logger.LogError("Trying to clone selection but a clone already exists!\n");
            return;
        }

        // Maps each original to its copy. The original is the scene node returned for the copy's
        // m_id before RegisterNewNode runs.
        Dictionary<Node, Node> clonedNodes = new Dictionary<Node, Node>();

        SceneManager sceneManager = SceneManager.GetInstance();

        m_onCloneSelection = new List<NodeReference>();

        for (int selectionIndex = 0; selectionIndex < m_selectedNodes.Count; selectionIndex++)
        {
            Node node = m_selectedNodes[selectionIndex];

            if (node == null || node.IsDeleted || node.IsAboutToBeDestroyed) 
                continue;

            m_onCloneSelection.Add(node.Reference);

            if(m_enableDrag)
            {
                DragableNode dragableNode = node as DragableNode;
                if (dragableNode != null)
                {
                    dragableNode.ResetDrag();
                    dragableNode.OnDragEnd();
                }
            }

            UnSelectNodeFirstNodeObjects(node);

            OnNodePreCloneRecursively(node);

            Node clonedRootNode = CopyNodeHierarchy(node);

            // A failed copy stops the whole clone operation through EndCloneSelection.
            if (clonedRootNode == null)
            {
                EndCloneSelection();
                return;
            }

            m_clonedSelection.Add(clonedRootNode.Reference);

            var clonedNodesArray = clonedRootNode.GetComponentsInChildren<Node>();
            if (clonedNodesArray == null)
            {
                Logger.Log("clonedNodes is undefined\n");
                EndCloneSelection();
                return;
            }

            // register new nodes early in the sceneManager
            for (int i = 0; i < clonedNodesArray.Length; i++)
            {
                Node clonedNode = clonedNodesArray[i];
                Node parentNode = SceneManager.GetInstance().GetNode(clonedNode.m_id);

                // root node is undefined or just after click on undo button
                if (parentNode == null || parentNode.IsDeleted || parentNode.IsAboutToBeDestroyed)
                {
                    clonedNode.DestroySelf();
                    continue;
                }

                // register new node
                sceneManager.RegisterNewNode(clonedNode);

                // OnPostClone runs after registration and receives the original node.
                clonedNode.OnPostClone(parentNode);

                // Only the first copy mapped to an original is kept, and later ones are ignored.
                if (!clonedNodes.ContainsKey(parentNode))
                {
                    clonedNodes.Add(parentNode, clonedNode);
                }

                // refresh pickable picking bounds
                if (clonedNode.NodeObjects != null && clonedNode.NodeObjects.Count > 0)
                {
                    Pickable clonedPickable = clonedNode.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                    if (clonedPickable != null)
                    {
                        clonedPickable.RefreshBounds();
                    }
                }
            }

            // change references of composite root node
            for (int i = 0; i < clonedNodesArray.Length; i++)
            {
                // Second pass, run once all copies are mapped. An item whose model points at an
                // original composite root is pointed at that root's copy, provided the copy is a
                // Composite3dItem. A missing or wrong copy is only logged.
                Item item = clonedNodesArray[i] as Item;
                if (item != null && item.Model != null && item.Model.CompositeRootNode != null)
                {
                    Node clonedItemCompositeRoot;
                    if (clonedNodes.TryGetValue(item.Model.CompositeRootNode, out clonedItemCompositeRoot))
                    {
                        if (clonedItemCompositeRoot is Composite3dItem)
                        {
                            item.Model.SetCompositePart(true, clonedItemCompositeRoot.Reference);
                        }
                        else
                        {
                            Logger.Log("Cloned item : " + item.m_id + " found composite root clone is not a 3D composite item\n", item);
                        }
                    }
                    else
                    {
                        Logger.Log("Unable to find cloned item : " + item.m_id + " composite root clone\n", item);
                    }
                }
            }

            // The copy goes under the original's parent with the same local position and rotation,
            // so it starts exactly on top of the original.
            clonedRootNode.Parent = node.Parent;
            clonedRootNode.Transform.localPosition = node.Transform.localPosition;
            clonedRootNode.Transform.localRotation = node.Transform.localRotation;
            clonedRootNode.UpdateBoundsFull();

            m_selectionIsCloned = true;
        }

        // Rebuilds groups among the copies. For each copied node that belongs to a group, the
        // copies of its group members are grouped together, and members that were not copied are
        // left out.
        foreach(var pairInfo in clonedNodes)
        {
            Node node = pairInfo.Key;
            Node clonedNode = pairInfo.Value;
            if (node.IsInGroup)
            {
                List<NodeReference> clonedGroupNodeRefs = new List<NodeReference>();
                var groupNodeRefs = node.GroupNodeRefs;
                for (int c = 0; c < groupNodeRefs.Count; c++)
                {
                    NodeReference nodeRef = groupNodeRefs[c];
                    if (nodeRef != null && nodeRef.Node != null)
                    {
                        Node clonedGroupNode = null;
                        if(clonedNodes.TryGetValue(nodeRef.Node, out clonedGroupNode))
                        {
                            clonedGroupNodeRefs.Add(clonedGroupNode.Reference);
                        }
                    }
                }
                if (clonedGroupNodeRefs.Count > 0)
                {
                    clonedNode.Group(clonedGroupNodeRefs);
                }
            }
        }

        // During a drag the copies take over. The drag reference moves to the copy of the original
        // reference, the reference frame is captured again from it, and the selection becomes the
        // clone roots. Each clone root starts dragging against the new reference, and one drag
        // step places them all at once.
        if (m_enableDrag && m_dragReferencePickable != null)
        {
            Node clonedNode = null;
            if (!clonedNodes.TryGetValue(m_dragReferencePickable.Node, out clonedNode))
            {
                Logger.LogError("Unable to find cloned drag reference node\n");
                EndCloneSelection();
                return;
            }

            m_onCloneDragReferencePickable = m_dragReferencePickable;
            DragReferencePickable = clonedNode.GetFirstVisibleNodeObjectInLayer(LayerDefines.allVisibleMask) as Pickable;

            if (m_dragReferenceNode != null)
            {
                m_dragReferenceWorldPosition = m_dragReferenceNode.Transform.position;
                m_dragReferenceRightAxis = m_dragReferenceNode.Transform.right;
                m_dragReferenceUpAxis = m_dragReferenceNode.Transform.up;
                m_dragReferenceForwardAxis = m_dragReferenceNode.Transform.forward;
            }
            else
            {
                Logger.LogError("Drag reference node is undefined\n");
                EndCloneSelection();
                return;
            }

            m_selectedNodes.Clear();

            for (int i = 0; i < m_clonedSelection.Count; i++)
            {
                DragableNode node = m_clonedSelection[i].Node as DragableNode;
                if (node != null)
                {
                    SelectNodeFirstNodeObjects(node);
                    if (!node.OnDragBegin(m_dragReferenceNode))
                    {
                        Logger.LogError("Node : " + node.m_id + " can't drag!\n", node);
                    }

                    if (!m_selectedNodes.Contains(node))
                    {
                        m_selectedNodes.Add(node);
                        m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
                    }
                }
                else
                {
                    Logger.LogError("cloned node to select and drag is undefined\n");
                }
            }

            UpdateDragMove();
        }

        // Stays raised until a drag end, or until EndCloneSelection or DeleteSelectionClone run
        // outside a drag.
        m_commandManager.BlockCommandsAlteringScene = true;
        Logger.Log("BeginCloneSelection : " + m_clonedSelection.Count + ": " + string.Join(",", m_clonedSelection) + "\n");
    }

    private Node CopyNodeHierarchy(Node root)
    {
        if (root == null)
        {
            return null;
        }

        Node clonedNode = CopyNode(root);
        if (clonedNode == null)
        {
            return null;
        }

        List<Node> children = new List<Node>();
        root.GetChildren(ref children, true, false, false);
        foreach (Node child in children)
        {
            Node clonedChild = CopyNodeHierarchy(child);
            if (clonedChild != null)
            {
                clonedChild.Transform.parent = clonedNode.Transform;
                clonedChild.FindParent();
            }
        }

        return clonedNode;
    }

    private Node CopyNode(Node nodeToCopy)
    {
        if (nodeToCopy == null)
        {
            return null;
        }

        Item item = (Item)nodeToCopy;

        List<Node> children = new List<Node>();
        nodeToCopy.GetChildren(ref children, true, false, false);
        foreach (Node child in children)
        {
            child.Transform.parent = null;
        }

        // A visual representation from the library entry is detached as well, so Instantiate does
        // not duplicate it. The copy receives a fresh instance from the library entry further
        // down.
        if (item.Model?.LibEntry?.HasVisualRepresentation == true)
        {
            item.VisualRepresentation.Root.parent = null;
        }

        GameObject clonedGameObject = Instantiate(item.gameObject);
        if (clonedGameObject == null)
        {
            Logger.Log("copied Gameobject is undefined\n");
        }

        foreach (Node child in children)
        {
            child.Transform.parent = item.Transform;
        }

        if (item.Model?.LibEntry?.HasVisualRepresentation == true)
        {
            item.VisualRepresentation.Root.parent = item.Transform;
        }

        Item clonedItem = clonedGameObject?.GetComponent<Item>();
        if (clonedItem == null)
        {
            Logger.Log("copied Item is undefined\n");
            return null;
        }
        // The world pose is copied explicitly, because the copy was instantiated without a parent.
        clonedItem.transform.position = nodeToCopy.transform.position;
        clonedItem.transform.rotation = nodeToCopy.transform.rotation;

        if (item.Model?.LibEntry?.HasVisualRepresentation == true)
        {
            // The new representation gets the original's local position, rotation and scale under
            // the copy. If instantiation returns null, the copy keeps a null representation.
            var clonedRepr = item.Model.LibEntry.Instantiate();
            clonedItem.VisualRepresentation = clonedRepr;
            if (clonedRepr != null)
            {
                clonedItem.VisualRepresentation.Root.parent = clonedItem.Transform;
                clonedRepr.Root.localPosition = item.VisualRepresentation.Root.localPosition;
                clonedRepr.Root.localRotation = item.VisualRepresentation.Root.localRotation;
                clonedRepr.Root.localScale = item.VisualRepresentation.Root.localScale;
            }
        }
        else
        {
            clonedItem.AssetTransform = clonedItem.AssetTransform;
        }

        return clonedItem;
    }

    private void DeleteSelectionClone()
    {
        Logger.Log("DeleteSelectionClone : " + m_clonedSelection.Count + " node(s)\n");

        // Outside a drag the command block is lifted here. During a drag it stays raised until the
        // drag ends.
        if (!m_enableDrag)
        {
            m_commandManager.BlockCommandsAlteringScene = false;
        }

        for (int i = 0; i < m_clonedSelection.Count; i++)
        {
            Node node = m_clonedSelection[i].Node;

            if (m_selectedNodes.Contains(node))
            {
                m_selectedNodes.Remove(node);
            }

            node.DestroyRecursively();
        }

        m_clonedSelection.Clear();
        m_selectionIsCloned = false;

        if(m_enableDrag)
        {
            DragReferencePickable = m_onCloneDragReferencePickable;
            if (m_dragReferenceNode != null)
            {
                m_dragReferenceWorldPosition = m_dragReferenceNode.Transform.position;
                m_dragReferenceRightAxis = m_dragReferenceNode.Transform.right;
                m_dragReferenceUpAxis = m_dragReferenceNode.Transform.up;
                m_dragReferenceForwardAxis = m_dragReferenceNode.Transform.forward;
            }
            else
            {
                Logger.LogError("Drag reference node is undefined\n");
                return;
            }

            m_selectedNodes.Clear();

            for (int i = 0; i < m_onCloneSelection.Count; i++)
            {
                DragableNode node = m_onCloneSelection[i].Node as DragableNode;
                if (node != null)
                {
                    SelectNodeFirstNodeObjects(node);
                    if (!node.OnDragBegin(m_dragReferenceNode))
                    {
                        Logger.LogError("Node : " + node.m_id + " can't drag!\n", node);
                    }

                    if (!m_selectedNodes.Contains(node))
                    {
                        m_selectedNodes.Add(node);
                        m_onSelectionChangedCallback?.Invoke(m_selectedNodes);
                    }
                }
                else
                {
                    Logger.LogError("Node to select and drag is undefined\n");
                }
            }

            if (m_onCloneSelection != null)
            {
                m_onCloneSelection.Clear();
                m_onCloneSelection = null;
            }

            UpdateDragMove();
        }

        UpdatePicking();
    }

    private void EndCloneSelection()
    {
        Logger.Log("EndCloneSelection : " + m_clonedSelection.Count + ": " + string.Join(",", m_clonedSelection) + "\n");

        if (!m_enableDrag)
        {
            m_commandManager.BlockCommandsAlteringScene = false;
        }

        m_selectionIsCloned = false;
        m_clonedSelection.Clear();

        if (m_onCloneSelection != null)
        {
            m_onCloneSelection.Clear();
            m_onCloneSelection = null;
        }
    }

    private void DragMoveOnReferencePlane()
    {
        if (m_dragReferenceNode == null)
            return;

        MathUtils.Plane3 plane = new MathUtils.Plane3(m_dragReferenceUpAxis, m_dragReferenceWorldPosition);
        Ray ray = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);

        MathUtils.Line3 ray3 = new MathUtils.Line3(ray.origin, ray.origin + ray.direction);

        Vector3 intersectPoint = Vector3.zero;
        MathUtils.GetLine3Plane3Intersection(ray3, plane, out intersectPoint);

        if (m_snapManager.IsSnapEnabled)
        {
            Vector3 snapThreshold = Vector3.zero;
            snapThreshold.x = MiscUtils.WorldSnapThresholdAtPoint(intersectPoint,
                                                                            m_dragReferenceRightAxis, m_thickPickingSnapPixelThreshold, m_camera);
            snapThreshold.z = MiscUtils.WorldSnapThresholdAtPoint(intersectPoint,
                                                                            m_dragReferenceForwardAxis, m_thickPickingSnapPixelThreshold, m_camera);
            Vector3 distVec = intersectPoint - m_dragReferenceWorldPosition;
            // snap right, forward or both
            int snapped = 0;
            // distOH is the signed offset along one axis. With a threshold of 0.05, an offset of
            // 0.03 along right is removed, so the point lies on the forward line through the
            // start.
            float distOH = Vector3.Dot(distVec, m_dragReferenceRightAxis);
            Color snapColor = Color.blue;
            if (Mathf.Abs(distOH) <= snapThreshold.x)
            {
                intersectPoint -= distOH * m_dragReferenceRightAxis;
                snapped++;
            }
            distOH = Vector3.Dot(distVec, m_dragReferenceForwardAxis);
            if (Mathf.Abs(distOH) <= snapThreshold.z)
            {
                intersectPoint -= distOH * m_dragReferenceForwardAxis;
                snapped++;
                snapColor = Color.red;
            }
            if (snapped == 1)
            {
                Vector3 snapLineDir = (intersectPoint - m_dragReferenceWorldPosition).normalized;
                DrawUtils.DrawLine(intersectPoint + 10000f * snapLineDir, intersectPoint - 10000f * snapLineDir, snapColor, true);
            }
        }

        m_dragReferenceNode.DragMove(intersectPoint, m_dragReferenceUpAxis, null);
    }

    private void UpdateDragMoveInDirection(Vector3 dir)
    {
        if (m_dragReferenceNode != null)
        {
            m_dragReferenceNode.DragMove(m_dragReferenceNode.Transform.position + m_dragReferenceNode.Transform.TransformDirection(dir), m_dragReferenceUpAxis, null);
        }

        for (int i = 0; i < m_selectedNodes.Count; i++)
        {
            DragableNode node = m_selectedNodes[i] as DragableNode;
            if (node != null && node != m_dragReferenceNode)
            {
                node.DragMoveReference();
            }
        }
    }

    private void UpdateDragMove()
    {
        if (m_currentHoveredInfo.collider != null)
        {
            m_dragLocationValid = true;

            // drag node on a reference plane if alt is pressed
            if (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.LeftAlt))
            {
                DragMoveOnReferencePlane();
                m_dragReferenceWasOnSnapCollider = false;
            }
            else if (m_currentHoveredInfo.snapCollider != null && m_snapManager.IsSnapEnabled && m_dragReferenceNode.DragMoveOnSnapCollider(m_currentHoveredInfo.pickPoint, m_currentHoveredInfo.snapCollider))
            {
                m_dragReferenceWasOnSnapCollider = true;
            }
            else if (m_currentHoveredInfo.pickableCollider != null)
            {
                if (m_currentHoveredInfo.pickableCollider.IsSharingColliderWithSnapCollider &&
                                    m_snapManager.IsSnapEnabled && m_dragReferenceNode.DragMoveOnSnapCollider(m_currentHoveredInfo.pickPoint, m_currentHoveredInfo.pickableCollider.SnapCollider))
                {
                    m_dragReferenceWasOnSnapCollider = true;
                }
                else
                {
                    m_dragReferenceNode.DragMove(m_currentHoveredInfo.pickPoint, m_currentHoveredInfo.pickNormal, m_currentHoveredInfo.snapable);
                    // Leaving a snap collider clears the cursor pixel offset that was set when the
                    // drag started.
                    if (m_dragReferenceWasOnSnapCollider)
                        UIMainController.Instance.Cursor.CursorPixelOffset = Vector3.zero;
                    m_dragReferenceWasOnSnapCollider = false;
                }
            }
            else if (m_currentHoveredInfo.pickable != null)
            {
                if (m_currentHoveredInfo.pickable.IsSharingColliderWithSnapCollider &&
                    m_snapManager.IsSnapEnabled && m_dragReferenceNode.DragMoveOnSnapCollider(m_currentHoveredInfo.pickPoint, m_currentHoveredInfo.pickable.SnapCollider))
                {
                    m_dragReferenceWasOnSnapCollider = true;
                }
                else
                {
                    m_dragReferenceNode.DragMove(m_currentHoveredInfo.pickPoint, m_currentHoveredInfo.pickNormal, m_currentHoveredInfo.snapable);
                    if (m_dragReferenceWasOnSnapCollider)
                        UIMainController.Instance.Cursor.CursorPixelOffset = Vector3.zero;
                    m_dragReferenceWasOnSnapCollider = false;
                }
            }

            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                DragableNode node = m_selectedNodes[i] as DragableNode;
                if (node != null && node != m_dragReferenceNode)
                {
                    node.DragMoveReference();
                }
            }
        }
        else
        {
            m_dragLocationValid = false;

            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                DragableNode node = m_selectedNodes[i] as DragableNode;
                if (node != null)
                {
                    node.ResetDrag();
                }
            }
        }
    }

    private void SnapDragRotationAngle()
    {
        if (!m_snapManager.IsSnapEnabled)
        {
            m_dragRotationSnapAngle = m_dragRotationAngle;
            return;
        }

        if (Mathf.Abs(m_dragRotationAngle - m_dragRotationLastAngle) < Mathf.Epsilon)
        {
            return;
        }

        Vector3 rotationPlaneRight = Vector3.forward;
        Vector3 rotationPlaneUp = Vector3.up;

        // Chooses a world right and up pair by comparing the signed components of the reference up
        // axis. The defaults, forward and up, stay when neither test picks another pair.
        if (m_dragReferenceUpAxis.x > m_dragReferenceUpAxis.y)
        {
            if (m_dragReferenceUpAxis.x > m_dragReferenceUpAxis.z)
            {
                rotationPlaneRight = Vector3.right;
                rotationPlaneUp = Vector3.up;
            }
        }
        else
        {
            if (m_dragReferenceUpAxis.y > m_dragReferenceUpAxis.z)
            {
                rotationPlaneRight = Vector3.up;
                rotationPlaneUp = Vector3.forward;
            }
        }
        float planesAngle = Vector3.Angle(rotationPlaneRight, m_dragReferenceUpAxis);
        Vector3 axis = Vector3.Cross(rotationPlaneRight, m_dragReferenceUpAxis).normalized;

        // rotationPlaneUp is turned by the angle between rotationPlaneRight and the reference up
        // axis, about their shared normal. This gives the zero-heading direction used to measure
        // the reference's right axis.
        Vector3 referenceTrueRightAxis = Quaternion.AngleAxis(planesAngle, axis) * rotationPlaneUp;

        referenceTrueRightAxis.Normalize();

        float referenceAngle = Vector3.Angle(referenceTrueRightAxis, m_dragReferenceRightAxis);
        Vector3 referenceAngleRotAxis = Vector3.Cross(referenceTrueRightAxis, m_dragReferenceRightAxis);
        // Vector3.Angle is unsigned, so the sign is taken from which side of the up axis the cross
        // product falls on.
        if (Vector3.Dot(referenceAngleRotAxis, m_dragReferenceUpAxis) < 0)
            referenceAngle = -referenceAngle;

        referenceAngle += m_dragRotationAngle;

        float snappedAngle = Mathf.Round(referenceAngle / m_dragRotationAngleSnapStep) * m_dragRotationAngleSnapStep;

        float deltaAngle = snappedAngle - referenceAngle;

        m_dragRotationSnapAngle = m_dragRotationAngle + deltaAngle;
    }

    private void UpdateDragRotation()
    {
        Vector3 u0 = m_camera.WorldToScreenPoint(m_dragReferenceWorldPosition + m_dragReferenceUpAxis);
        Vector3 u1 = m_camera.WorldToScreenPoint(m_dragReferenceWorldPosition);
        Vector3 screenUp = u0 - u1;

        m_dragRotationLastAngle = m_dragRotationAngle;

        Vector3 mousePos = UIMainController.Instance.Cursor.MousePosition;
        if (Mathf.Abs(screenUp.x) > Mathf.Abs(screenUp.y))
        {
            m_dragRotationAngle = -m_dragRotationSensitivity * (mousePos.y - m_onMouseLeftButtonDownPos.y);
        }
        else
        {
            m_dragRotationAngle = -m_dragRotationSensitivity * (mousePos.x - m_onMouseLeftButtonDownPos.x);
        }

        SnapDragRotationAngle();

        m_rotateGizmo.RotateBy(m_dragRotationSnapAngle);
    }

    private void UpdateDragUniformScale()
    {
        m_dragUniformScaleFactor = 1f + m_dragUniformScaleSensitivity * (UIMainController.Instance.Cursor.MousePosition.y - m_onMouseLeftButtonDownPos.y);
        m_dragUniformScaleFactor = Mathf.Clamp(m_dragUniformScaleFactor, 0.0f, float.PositiveInfinity);

        Vector3 scale = m_dragUniformScaleFactor * Vector3.one;
        if (m_pickInfo.pickable != null && m_pickInfo.pickable.Selected)
        {
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                (m_selectedNodes[i] as DragableNode).DragScale(scale);
            }
        }
    }

    private void UpdatePushPull()
    {
        PushPullGizmo pushPullGizmo = m_pickInfo.manipGizmo as PushPullGizmo;
        if (pushPullGizmo != null)
        {
            if (!m_updatingPushPull)
            {
                m_updatingPushPull = true;
                m_pushPullOrigin = m_pickInfo.pickPoint;
                m_pushPullDirection = m_pickInfo.pickNormal;
                
            }

            MathUtils.Plane3 plane = new MathUtils.Plane3(Vector3.Cross(m_pushPullDirection, Vector3.Cross(m_pushPullDirection, m_pushPullOrigin - m_camera.transform.position)).normalized, m_pushPullOrigin);
            Ray ray = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);
            MathUtils.Line3 ray3 = new MathUtils.Line3(ray.origin, ray.origin + ray.direction);
            Vector3 intersectPoint = Vector3.zero;
            MathUtils.GetLine3Plane3Intersection(ray3, plane, out intersectPoint);

            float distanceToIntersectPoint = Vector3.Dot(intersectPoint - m_pushPullOrigin, m_pushPullDirection);

            DrawUtils.DrawLine(m_pushPullOrigin, m_pushPullOrigin + distanceToIntersectPoint * m_pushPullDirection, Color.yellow,true);
            if (m_inputEventListener.GetInputEvent("uniformScale"))
            {
                distanceToIntersectPoint = m_dragUniformScaleSensitivity * (UIMainController.Instance.Cursor.MousePosition.y - m_onMouseLeftButtonDownPos.y);
                pushPullGizmo.PushPull(Vector3.up, distanceToIntersectPoint, true);
            }
            else
            {
                pushPullGizmo.PushPull(m_pickInfo.pickNormal, distanceToIntersectPoint, false);
            }
        }
    }

    private void BeginMove()
    {
        if (m_moveGizmo.IsActive())
        {
            m_moveGizmo.Deactivate();
        }
    }

    private void EndMove()
    {
        if (m_moveGizmo.IsActive())
        {
            m_moveGizmo.Deactivate();
        }
    }

    private void EndDragMove()
    {
        // Cleared before any command is issued below.
        m_commandManager.BlockCommandsAlteringScene = false;

        if (m_selectedNodes.Count > 0)
        {
            m_moveGizmo.Deactivate();

            UIMainController.Instance.Cursor.CursorPixelOffset = Vector3.zero;
            m_dragReferenceWasOnSnapCollider = false;

            if (m_dragLocationValid && m_dragReferenceNode != null)
            {
                Vector3 dragReferenceRight = m_dragReferenceNode.Transform.right;
                Vector3 dragReferencePosition = m_dragReferenceNode.Transform.position;
                Vector3 dragReferenceUp = m_dragReferenceNode.Transform.up;
                DropSnapType dropSnapType = (m_dragReferenceNode as Item).Model.DropSnapType;

                bool accepted = false;

                Node dropParent = null;
                    
                if (m_currentHoveredInfo.pickable != null)
                {
                    dropParent = m_currentHoveredInfo.pickable.Node;
                }
                else if (m_currentHoveredInfo.snapCollider != null)
                {
                    dropParent = m_currentHoveredInfo.snapCollider.Node;
                }
                else
                {
                    Logger.LogError("Drop parent is undefined!\n");
                    for (int i = 0; i < m_selectedNodes.Count; i++)
                    {
                        (m_selectedNodes[i] as DragableNode).OnDragEnd();
                    }
                    if (m_commandManager.IsMacroCommandCreateMode())
                    {
                        m_commandManager.EndMacroCommand();
                    }
                    return;
                }
                
                // A drop parent with id -1 lifts the drop position by 0.001 along world up.
                if(dropParent.m_id == -1)
                {
                    dragReferencePosition += 0.001f * Vector3.up;
                }

                for (int i = 0; i < m_selectedNodes.Count; i++)
                {
                    DragableNode node = m_selectedNodes[i] as DragableNode;
                    if (node != null)
                    {
                        node.OnDragEnd();
                    }

                    // The DropAtCommand carries the drop parent if at least one selected node is
                    // not already its child and is not the parent itself. Otherwise it gets null.
                    if (!accepted && node.Transform.parent != dropParent.Transform)
                    {
                        if (dropParent.Transform != node.Transform)
                        {
                            accepted = true;
                        }
                        else
                        {
                            Logger.LogCritical("Trying to parent item : " + node.m_id
                                               + " to itself!\n", node.Transform);
                        }
                    }
                }

                if (!dropParent.IsDeleted
                    && !dropParent.IsAboutToBeDestroyed)
                    
                {
                    if (accepted)
                    {
                        m_commandManager.SetCommand<DropAtCommand>(dropParent, dragReferencePosition, dragReferenceUp,
                            dragReferenceRight, m_dragReferenceNode, dropSnapType);
                    }
                    else
                    {
                        m_commandManager.SetCommand<DropAtCommand>(null, dragReferencePosition, dragReferenceUp, dragReferenceRight, m_dragReferenceNode, dropSnapType);
                    }
                    // Closes the macro opened when a shift-clone was committed on release, so the
                    // clone and the drop form one macro.
                    if (m_commandManager.IsMacroCommandCreateMode())
                    {
                        m_commandManager.EndMacroCommand();
                    }
                }
                else
                {
                    Logger.LogError("Droping on deleted node!\n");
                }
            }
            else
            {
                for (int i = 0; i < m_selectedNodes.Count; i++)
                {
                    DragableNode node = m_selectedNodes[i] as DragableNode;
                    if (node != null)
                    {
                        node.OnDragEnd();
                    }
                }
                if (m_dragReferencePickable == null)
                {
                    Logger.LogError("Selection root is null!!!! One day you'll find out why!\n", m_pickInfo.pickable);
                }
            }
        }
    }

    private void EndDragRotate()
    {
        m_commandManager.BlockCommandsAlteringScene = false;

        if (m_selectedNodes.Count > 0)
        {
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                DragableNode node = m_selectedNodes[i] as DragableNode;
                if (node != null)
                {
                    node.OnDragEnd();
                }
            }

            if (m_pickInfo.pickable != null)
            {
                if (m_pickInfo.pickable.GetSelectionRoot() != null)
                {
                    m_commandManager.SetCommand<RotateCommand>(m_dragRotationSnapAngle, m_dragReferenceNode, m_selectedNodes);
                }
            }
            else
            {
                Logger.LogError("PickInfo pickable is undefined!\n");
            }
        }
    }

    private void EndDragUniformScale()
    {
        if (m_selectedNodes.Count > 0)
        {
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                DragableNode node = m_selectedNodes[i] as DragableNode;
                if (node != null)
                {
                    node.OnDragEnd();
                }
            }

            m_commandManager.SetCommand<UniformScaleCommand>(m_dragUniformScaleFactor);
        }
    }

    private void BeginSelect()
    {
        m_inputController.SetActiveInputMode(m_defaultInputModeName);
    }

    private void ApplyPushPull()
    {
    }

    private void EndPushPull()
    {
        Logger.Log("EndPushPull\n", Logger.DebugMask.MANIPS);
        m_pushPullGizmo.Deactivate();
        m_updatingPushPull = false;
    }

    private void BeginPushPull()
    {
        Logger.Log("BeginPushPull\n", Logger.DebugMask.MANIPS);
        m_pushPullGizmo.Activate();
    }

    private void BeginRotate()
    {
        Logger.Log("BeginRotate\n", Logger.DebugMask.MANIPS);
        m_rotateGizmo.Activate();
    }

    private void EndRotate()
    {
        m_rotateGizmo.Deactivate();
    }

    private void BeginAlign()
    {
        Logger.Log("BeginAlign\n", Logger.DebugMask.MANIPS);
        m_alignGizmo.Activate();
    }

    private void EndAlign()
    {
        Logger.Log("EndAlign\n", Logger.DebugMask.MANIPS);
        m_alignGizmo.Deactivate();
    }

    private void BeginSpacing()
    {
        Logger.Log("BeginSpacing\n", Logger.DebugMask.MANIPS);
        m_spacingGizmo.Activate();
    }

    private void EndSpacing()
    {
        Logger.Log("EndSpacing\n", Logger.DebugMask.MANIPS);
        m_spacingGizmo.Deactivate();
    }

    /// <summary>
    /// m_zonePoints holds the zone points placed so far. m_zoneAlignmentPoints is rebuilt every
    /// frame with the earlier points the cursor is aligned to.
    /// </summary>
    private List<Vector3> m_zonePoints;
    private List<Vector3> m_zoneAlignmentPoints;
    private void BeginZoneCreation()
    {
        UIMainController.Instance.Cursor.SetCursor("zone");
        m_inputController.SetActiveInputMode("zoneCreation");

        if (m_zonePoints == null)
        {
            m_zonePoints = new List<Vector3>();
        }
        else
        {
            m_zonePoints.Clear();
        }

        if (m_zoneAlignmentPoints == null)
        {
            m_zoneAlignmentPoints = new List<Vector3>();
        }
    }

    private void UpdateZoneCreation()
    {
        bool pickValid = false;

        Vector3 pickPoint = Vector3.zero;

        bool canEnd = false;
        bool validZoneSegments = false;

        if (m_currentHoveredInfo.pickable != null)
        {
            pickValid = true;
            pickPoint = m_currentHoveredInfo.pickPoint;
            pickPoint = pickPoint + 0.005f * m_currentHoveredInfo.pickNormal;

            if (m_zonePoints.Count > 0)
            {
                Vector3 zonePoint = m_zonePoints[0];

                MathUtils.Plane3 plane3 = new MathUtils.Plane3(Vector3.up, zonePoint);

                MathUtils.GetLine3Plane3Intersection(new MathUtils.Line3(m_cameraController.transform.position, pickPoint),
                                                     plane3, out pickPoint);
            }
        }

        if (m_zonePoints.Count > 0)
        {
            if (pickValid)
            {
                float rightThreshold = MiscUtils.WorldSnapThresholdAtPoint(pickPoint,
                                                                                  Vector3.right, m_zonePixelSnapThreshold, m_camera);
                float forwardThreshold = MiscUtils.WorldSnapThresholdAtPoint(pickPoint,
                                                                                  Vector3.forward, m_zonePixelSnapThreshold, m_camera);

                m_zoneAlignmentPoints.Clear();

                Color zoneColor = m_graphicsManager.m_zoneEditColor;
                int j = 0;
                int count = m_zonePoints.Count;
                do
                {
                    // For each earlier point, an x match within the threshold snaps x and a z
                    // match snaps z. A match on the last point only recolors the band: blue for x,
                    // red for z. Matching both x and z of the first point closes the zone, turns
                    // the band yellow and stops the loop. Other matches become alignment guides.
                    Vector3 zonePoint = m_zonePoints[j];
                    bool aligned = false;

                    float delta = pickPoint.x - zonePoint.x;

                    if (Mathf.Abs(delta) < rightThreshold)
                    {
                        pickPoint.x -= delta;
                        if (j < count - 1)
                        {
                            m_zoneAlignmentPoints.Add(zonePoint);
                        }
                        else
                        {
                            zoneColor = Color.blue;
                        }
                        aligned = true;
                    }

                    delta = pickPoint.z - zonePoint.z;
                    if (Mathf.Abs(delta) < forwardThreshold)
                    {
                        pickPoint.z -= delta;
                        if (j < count - 1)
                        {
                            // j == 0 is also the last point when only one point exists, and that
                            // case falls into the red branch. So closing needs at least two placed
                            // points.
                            if (j == 0 & aligned)
                            {
                                zoneColor = Color.yellow;
                                canEnd = true;
                                m_zoneAlignmentPoints.Clear();
                                break;
                            }
                            else
                            {
                                m_zoneAlignmentPoints.Add(zonePoint);
                            }
                        }
                        else
                        {
                            zoneColor = Color.red;
                        }
                        aligned = true;
                    }

                    j++;
                } while (j < count);

                for (j = 0; j < m_zoneAlignmentPoints.Count; j++)
                {
                    m_graphicsManager.DrawLine(m_zoneAlignmentPoints[j], pickPoint, m_graphicsManager.m_zoneSnapAlignmentRulersColor, true);
                }

                // try to find collision with zone segments
                if (!canEnd && m_zonePoints.Count >= 3)
                {
                    // From three points on, the band from the last point is tested in the xz plane
                    // against every earlier segment except the one ending at the last point. A
                    // crossing turns the band magenta and blocks adding the point.
                    Vector3 segSrc = m_zonePoints[m_zonePoints.Count - 1];
                    MathUtils.Segment2 zoneBuildingSegment = new MathUtils.Segment2(new Vector2(segSrc.x, segSrc.z), new Vector2(pickPoint.x, pickPoint.z));
                    for (j = 0; j <= m_zonePoints.Count - 3; j++)
                    {
                        Vector3 src = m_zonePoints[j];
                        Vector3 dst = m_zonePoints[j + 1];
                        MathUtils.Segment2 segment = new MathUtils.Segment2(new Vector2(src.x, src.z), new Vector2(dst.x, dst.z));

                        if (MathUtils.DoSegment2Segment2Intersect(zoneBuildingSegment, segment))
                        {
                            validZoneSegments = true;
                            zoneColor = Color.magenta;
                            break;
                        }
                    }
                }

                m_graphicsManager.DrawLine(m_zonePoints[m_zonePoints.Count - 1], pickPoint,
                                           zoneColor, true);
            }

            for (int i = 0; i < m_zonePoints.Count - 1; i++)
            {
                m_graphicsManager.DrawLine(m_zonePoints[i], m_zonePoints[i + 1],
                                           m_graphicsManager.m_zoneEditColor, true);
            }
        }

        // A click adds the point unless the pick is invalid or the band crosses. A closing click
        // with at least two points appends the point, hands the list to TurnoverController and
        // returns the mode to Select, which runs EndZoneCreation.
        if (m_inputEventListener.GetInputEvent("addZonePoint"))
        {
            if (pickValid && !validZoneSegments)
            {
                if (canEnd)
                {
                    if (m_zonePoints.Count > 1)
                    {
                        m_zonePoints.Add(pickPoint);

                        TurnoverController.GetInstance().SetEditedZonePoints(m_zonePoints);

                        m_inputController.SetActiveInputMode(m_defaultInputModeName);
                    
                        ManipMode = ManipMode.Select;
                        UIMainController.Instance.Cursor.SetCursor("select");
                    }
                }
                else
                {
                    m_zonePoints.Add(pickPoint);
                }
            }
        }

        if (m_inputEventListener.GetInputEvent("cancelZoneCreation"))
        {
            m_inputController.SetActiveInputMode(m_defaultInputModeName);
            
            ManipMode = ManipMode.Select;
            UIMainController.Instance.Cursor.SetCursor("select");
        }
    }

    private void EndZoneCreation()
    {
        m_inputController.SetActiveInputMode(m_defaultInputModeName);

        TurnoverController.GetInstance().StopZoneEdition();
    }

    private void UpdateDrag()
    {
        if (m_enableDrag)
        {
            if (m_selectedNodes.Count > 0)
            {
                if (m_currentManipMode == ManipMode.Move)
                {
                    UpdateDragMove();
                }
                else if (m_currentManipMode == ManipMode.Rotate)
                {
                    UpdateDragRotation();
                }
                else if (m_currentManipMode == ManipMode.Scale)
                {
                    UpdateDragUniformScale();
                }
            }
        }
        else if (!m_commandManager.BlockCommandsAlteringScene)
        {
            if (m_pickInfo.pickable != null)
            {
                if ((UIMainController.Instance.Cursor.MousePosition - m_onMouseLeftButtonDownPos).sqrMagnitude > 5.0f)
                {
                    if (m_currentManipMode == ManipMode.Rotate)
                    {
                        DragReferencePickable = m_pickInfo.pickable.GetSelectionRoot();
                        if (m_dragReferenceNode != null)
                        {
                            m_enableDrag = true;
                            m_commandManager.BlockCommandsAlteringScene = true;
                            m_dragReferenceWorldPosition = m_dragReferenceNode.GetCenter();
                            m_dragReferenceRightAxis = m_dragReferenceNode.Transform.right;
                            m_dragReferenceUpAxis = m_dragReferenceNode.Transform.up;
                            m_dragReferenceForwardAxis = m_dragReferenceNode.Transform.forward;

                            m_rotateGizmo.SetCentralNode(DragReferenceNode);
                        }
                    }
                    else if (m_currentManipMode == ManipMode.Move)
                    {
                        DragReferencePickable = m_pickInfo.pickable.GetSelectionRoot();
                        if (m_dragReferenceNode != null)
                        {
                            m_enableDrag = true;
                            m_commandManager.BlockCommandsAlteringScene = true;
                            m_dragReferenceWorldPosition = m_dragReferenceNode.Transform.position;
                            m_dragReferenceRightAxis = m_dragReferenceNode.Transform.right;
                            m_dragReferenceUpAxis = m_dragReferenceNode.Transform.up;
                            m_dragReferenceForwardAxis = m_dragReferenceNode.Transform.forward;
                        }
                    }
                    else
                    {
                        DragReferencePickable = m_pickInfo.pickable;
                        m_enableDrag = true;
                    }
                    // Issues the selection command for the pick before the drag is confirmed. The
                    // drag then continues only if the reference pickable is selected and the
                    // selection is not empty.
                    CheckSelection();

                    if (m_enableDrag)
                    {
                        if (m_dragReferencePickable.Selected && m_selectedNodes.Count > 0)
                        {
                            for (int i = 0; i < m_selectedNodes.Count; i++)
                            {
                                DragableNode node = m_selectedNodes[i] as DragableNode;
                                if (node == null || !node.OnDragBegin(m_dragReferenceNode))
                                {
                                    Logger.LogError("Node : " + node.m_id + " can't drag!\n", node);
                                }
                            }

                            if (m_currentManipMode == ManipMode.Move)
                            {
                                m_moveGizmo.Activate();

                                // A MultiShapeItem whose shape is not Laid gets no cursor offset.
                                // For every other reference, the cursor pixel offset is set to the
                                // screen vector from the grab point to the node's anchor.
                                bool followCursorOnMove = true;
                                if (m_dragReferenceNode != null)
                                {
                                    MultiShapeItem msItem = m_dragReferenceNode as MultiShapeItem;
                                    if (msItem != null && (msItem.Model as MultiShapeItemModel).Shape != ShapeType.Laid)
                                    {
                                        followCursorOnMove = false;
                                    }
                                }
                                if (followCursorOnMove)
                                {
                                    UIMainController.Instance.Cursor.CursorPixelOffset = m_camera.WorldToScreenPoint(m_dragReferenceNode.GetAnchor()) - m_camera.WorldToScreenPoint(m_currentHoveredInfo.pickPoint);
                                }
                            }
                        }
                        else
                        {
                            // Dragging from an unselected reference becomes a square selection
                            // instead.
                            m_enableDrag = false;
                            BeginSquareSelection();
                        }
                    }
                    else if (m_selectedNodes.Count == 0)
                    {
                        BeginSquareSelection();
                    }
                }
            }
            else
            {
                BeginSquareSelection();
            }
        }
    }

    private void UpdateSquareSelection()
    {
        Vector3 mousePosition = UIMainController.Instance.Cursor.MousePosition;
        float batonDepth = m_camera.nearClipPlane + 0.001f;
        Vector3 p0 = m_camera.ScreenToWorldPoint(new Vector3(m_onMouseLeftButtonDownPos.x, m_onMouseLeftButtonDownPos.y, batonDepth));
        Vector3 p1 = m_camera.ScreenToWorldPoint(new Vector3(mousePosition.x, m_onMouseLeftButtonDownPos.y, batonDepth));
        Vector3 p2 = m_camera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, batonDepth));
        Vector3 p3 = m_camera.ScreenToWorldPoint(new Vector3(m_onMouseLeftButtonDownPos.x, mousePosition.y, batonDepth));

        m_graphicsManager.DrawLine(p0, p1, Color.yellow, true);
        m_graphicsManager.DrawLine(p1, p2, Color.yellow, true);
        m_graphicsManager.DrawLine(p2, p3, Color.yellow, true);
        m_graphicsManager.DrawLine(p3, p0, Color.yellow, true);

        var nodes = SceneManager.GetInstance().GetAllNodes();
        for (int i = 0; i < nodes.Count; i++)
        {
            Node node = nodes[i];
            var item = node as Item;

            if (item != null && item.Model != null && item.Model.IsCompositePart)
                continue;

            if (!node.IsVisible)
                continue;
            if (MathUtils.IsBoxInsideScreenSquare(node.GetExtents(), node.GetCenter(), node.Transform, m_onMouseLeftButtonDownPos, mousePosition, m_camera))
            {
                if (!m_inSquareSelectionBox.Contains(node))
                {
                    m_inSquareSelectionBox.Add(node);
                }

                if(!IsNodeInSelectionHierarchy(node))
                {
                    bool lastAddToSelectionValid = AddToSelection(node);

                    if (lastAddToSelectionValid && (!(node is Composite3dItem)))
                    {
                        // try remove children selection
                        var children = node.Children;
                        for (int j = 0; j < children.Count; j++)
                        {
                            RemoveFromSelectionRecursively(children[j]);
                        }
                    }
                }
            }
            else if (m_inSquareSelectionBox.Contains(node))
            {
                m_inSquareSelectionBox.Remove(node);

                if (!node.IsInGroup)
                {
                    RemoveFromSelection(node);
                }
                else
                {
                    var groupNodeRefs = node.GroupNodeRefs;
                    List<Node> groupNodes = new List<Node>();
                    for (int j = 0; j < groupNodeRefs.Count; j++)
                    {
                        Node groupNode = groupNodeRefs[j].Node;

                        if (groupNode == node)
                            continue;

                        groupNodes.Add(groupNode);
                    }

                    // remove whole group
                    if (!m_inSquareSelectionBox.Intersect(groupNodes).Any())
                    {
                        RemoveFromSelection(node);
                    }
                }
            }
        }
    }

    void RemoveFromSelectionRecursively(Node node)
    {
        RemoveFromSelection(node);

        var children = node.Children;
        for (int i = 0; i < children.Count; i++)
        {
            RemoveFromSelectionRecursively(children[i]);
        }
    }

    private void BeginSquareSelection()
    {
        Logger.Log("BeginSquareSelection\n", Logger.DebugMask.MANIPS);
        m_commandManager.BlockCommandsAlteringScene = true;
        m_enableSquareSelection = true;
        m_inSquareSelectionBox = new List<Node>();

        Select(null);
    }

    private void EndSquareSelection()
    {
        Logger.Log("EndSquareSelection  selected nodes count : " + m_selectedNodes.Count + "\n", Logger.DebugMask.MANIPS);
        m_commandManager.BeginMacroCommand();

        foreach (Node node in m_selectedNodes)
        {
            m_commandManager.SetCommand<AddToSelectionCommand>(node);
        }

        m_commandManager.EndMacroCommand();
        m_commandManager.BlockCommandsAlteringScene = false;
        m_enableSquareSelection = false;
    }

    private void BeginRulerMeasure()
    {
        m_commandManager.BlockCommandsAlteringScene = true;

        m_currentRuler = HUDRuler.Create(m_thickPickingSnapPoint, m_thickPickingSnapNormal,
            m_thickPickedNode, m_thickPickedMeshCollider, m_thickPickingSnapVertexId1, m_thickPickingSnapVertexId2, Vector3.zero, Vector3.zero, null, null, -1, -1);

        m_currentRulerStart = m_thickPickingSnapPoint;
        m_currentRulerStartNormal = m_thickPickingSnapNormal;
        m_currentRulerStartParentNode = m_thickPickedNode;
        m_currentRulerStartParentMeshCollider = m_thickPickedMeshCollider;
        m_currentRulerStartVertexId1 = m_thickPickingSnapVertexId1;
        m_currentRulerStartVertexId2 = m_thickPickingSnapVertexId2;
    }

    /// <summary>
    /// Start data of the ruler being drawn. The previous-state fields are captured by
    /// BeginMoveRuler so EndMoveRuler can restore them.
    /// </summary>
    private Node m_currentRulerStartParentNode = null;
    private Vector3 m_currentRulerStart = Vector3.zero;
    private Vector3 m_currentRulerStartNormal = Vector3.zero;
    private CustomMeshCollider m_currentRulerStartParentMeshCollider = null;
    private int m_currentRulerStartVertexId1 = -1;
    private int m_currentRulerStartVertexId2 = -1;
    private Vector3 m_currentRulerPreviousStartMeasureDrawingLocalOffset = Vector3.zero;
    private Vector3 m_currentRulerPreviousEndMeasureDrawingLocalOffset = Vector3.zero;
    private HUDRuler m_currentRuler;
    private bool m_currentRulerPreviousIsMeasureDrawing = false;
    /// <summary>
    /// Assigned by callers before MoveRuler mode is entered, because BeginMoveRuler and
    /// EndMoveRuler act only on this ruler.
    /// </summary>
    public HUDRuler CurrentRuler
    {
        get { return m_currentRuler; }
        set { m_currentRuler = value; }
    }

    private void UpdateRulerMeasure()
    {
        if (m_currentRuler != null)
        {
            if (m_snapManager.IsSnapEnabled)
            {
                Vector3 snapThreshold = Vector3.zero;
                snapThreshold.x = MiscUtils.WorldSnapThresholdAtPoint(m_thickPickingSnapPoint,
                                                                                Vector3.right, m_thickPickingSnapPixelThreshold, m_camera);
                snapThreshold.y = MiscUtils.WorldSnapThresholdAtPoint(m_thickPickingSnapPoint,
                                                                                Vector3.up, m_thickPickingSnapPixelThreshold, m_camera);
                snapThreshold.z = MiscUtils.WorldSnapThresholdAtPoint(m_thickPickingSnapPoint,
                                                                                Vector3.forward, m_thickPickingSnapPixelThreshold, m_camera);

                Vector3 currentRulerDiff = m_thickPickingSnapPoint - m_currentRulerStart;

                int snappedAxis = 0;
                if (Mathf.Abs(currentRulerDiff.x) < snapThreshold.x)
                {
                    snappedAxis++;
                    m_thickPickingSnapPoint.x = m_currentRulerStart.x;
                }
                if (Mathf.Abs(currentRulerDiff.y) < snapThreshold.y)
                {
                    snappedAxis++;
                    m_thickPickingSnapPoint.y = m_currentRulerStart.y;
                }
                if (Mathf.Abs(currentRulerDiff.z) < snapThreshold.z)
                {
                    snappedAxis++;
                    m_thickPickingSnapPoint.z = m_currentRulerStart.z;
                }


                if (snappedAxis == 2)
                {
                    currentRulerDiff.Normalize();
                    m_currentRuler.SetLinesColor(new Color(Mathf.Abs(currentRulerDiff.x), Mathf.Abs(currentRulerDiff.y), Mathf.Abs(currentRulerDiff.z)));
                }
                else
                {
                    m_currentRuler.ResetLinesColor();
                }
            }

            m_currentRuler.UpdateRuler(m_currentRulerStart, m_currentRulerStartNormal,
                                       m_currentRulerStartParentNode, m_currentRulerStartParentMeshCollider,
                                       m_currentRulerStartVertexId1, m_currentRulerStartVertexId2,
                                       m_thickPickingSnapPoint, m_thickPickingSnapNormal,
                                       m_thickPickedNode, m_thickPickedMeshCollider,
                                       m_thickPickingSnapVertexId1, m_thickPickingSnapVertexId2);
        }
        else
        {
            Logger.LogError("Ruler is undefined!\n");
        }
    }

    private void EndRulerMeasure()
    {
        m_commandManager.BlockCommandsAlteringScene = false;
        if (m_currentRuler != null)
        {
            UpdateRulerMeasure();

            m_currentRuler.Destroy();

            if ((m_thickPickingSnapPoint - m_currentRulerStart).sqrMagnitude > 1e-06f)
            {
                m_commandManager.SetCommand<AddRulerCommand>(m_currentRuler.Id, 
                                                             m_currentRulerStart,
                                                             m_currentRulerStartNormal, 
                                                             m_currentRulerStartParentNode,
                                                             m_thickPickingSnapPoint,
                                                             m_thickPickingSnapNormal, 
                                                             m_thickPickedNode);
                //Event Segmentation logging:
                _activityLogger.Log("ruler_added", true);
            }
            else if (m_currentRulerStartParentNode != null)
            {
                HUDLaser.Create(m_currentRulerStartParentNode.transform, m_currentRulerStart, m_currentRulerStartNormal);
                //Event Segmentation logging:
                _activityLogger.Log("laser_added", true);
            }

            m_currentRuler = null;
            GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
            UIMainController.Instance.TooltipController.UITooltip = null;
        }
    }

    private void BeginMoveRuler()
    {
        if (m_currentRuler != null)
        {
            m_currentRulerPreviousIsMeasureDrawing = m_currentRuler.IsMeasureDrawing;
            m_currentRulerPreviousStartMeasureDrawingLocalOffset = m_currentRuler.StartPoint.measureDrawingLocalOffset;
            m_currentRulerPreviousEndMeasureDrawingLocalOffset = m_currentRuler.EndPoint.measureDrawingLocalOffset;
        }
    }

    private void UpdateMoveRuler()
    {
        if (m_currentRuler != null)
        {
            m_currentRuler.UpdateMeasureDrawing(true);
        }
    }

    private void EndMoveRuler()
    {
        if (m_currentRuler != null)
        {
            bool isMeasuring = m_currentRuler.IsMeasureDrawing;

            Vector3 startMeasurePoint = m_currentRuler.StartPoint.measureDrawingLocalOffset;
            Vector3 endMeasurePoint = m_currentRuler.EndPoint.measureDrawingLocalOffset;

            if (m_currentRulerPreviousIsMeasureDrawing)
            {
                m_currentRuler.SetMeasureDrawingData(m_currentRulerPreviousStartMeasureDrawingLocalOffset,
                                                     m_currentRulerPreviousEndMeasureDrawingLocalOffset);
            }
            else
            {
                m_currentRuler.DisableMeasureDrawing();
            }
            m_commandManager.SetCommand<SetRulerMeasureDrawingCommand>(m_currentRuler, isMeasuring, startMeasurePoint, endMeasurePoint);

            m_currentRuler = null;
        }
    }

    private void BeginNote()
    {
        m_inputController.SetActiveInputMode("noteCreation");
    }

    private void UpdateNoteV2()
    {
        // Add Note-----------------------------------------------------------
        if (m_inputEventListener.GetInputEvent("createNote"))
        {
            if (m_currentHoveredInfo.pickable != null && m_currentHoveredInfo.pickable.Node.m_id != -1)
            {
                 //Event Segmentation logging:
                _activityLogger.Log("note_added", true);

                m_commandManager.SetCommand<AddNoteV2Command>(m_currentHoveredInfo.pickable.Node, m_currentHoveredInfo.pickPoint);
                GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
            }
        }
        if (m_inputEventListener.GetInputEvent("cancelNoteCreation"))
        {
            GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
        }
    }

    private void EndNote()
    {
        UIMainController.Instance.Cursor.SetCursor("select");
        m_inputController.SetActiveInputMode("default");
    }

    private void BeginModifyItem()
    {
        if (m_currentModifiedItem != null)
        {
            m_inputController.SetActiveInputMode("modifyItem");
            UIMainController.Instance.Cursor.SetCursor("select");
            Pickable currentModifiedNodePickable = m_currentModifiedItem.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (currentModifiedNodePickable != null && currentModifiedNodePickable.Selected)
            {
                currentModifiedNodePickable.Unselect();
            }
        }
        else
        {
            Logger.LogError("Cuurent modified item is not set!");
        }
    }

    private void EndModifyItem()
    {
        m_inputController.SetActiveInputMode("default");
        if (m_currentModifiedItem != null)
        {
            m_currentModifiedItem.ExitModifyMode();

            if (!m_currentModifiedItem.IsAboutToBeDestroyed)
            {
                Pickable currentModifiedNodePickable = m_currentModifiedItem.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                if (currentModifiedNodePickable != null && !currentModifiedNodePickable.Selected)
                {
                    currentModifiedNodePickable.RefreshBounds();
                    currentModifiedNodePickable.Select();
                }
                RemoveFromSelection(m_currentModifiedItem);
                AddToSelection(m_currentModifiedItem);

                m_currentModifiedItem.UpdateBoundsFull();
            }

            m_currentModifiedItem = null;
        }
    }

    private void BeginPutToScale()
    {
        UIMainController.Instance.Cursor.SetCursor("zone");
        m_putToScaleTool = PutToScaleTool.Activate();
        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = false;
    }

    private void EndPutToScale()
    {
        if (m_putToScaleTool != null)
        {
            m_putToScaleTool.Deactivate();
            m_putToScaleTool = null;
        }
        UIMainController.Instance.Cursor.SetCursor("select");
        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = true;
    }

    /// <summary>
    /// Time of the last left release in the default input mode, used for the double-click expiry.
    /// </summary>
    private float m_lastMouseLeftUpTime;
    private void Update()
    {
        if (m_guiManager != null && m_guiManager.HasFocus())
            return;

        UpdatePicking();

        if (!m_doubleClicked
            && m_lastDoubleClickSelectionRoot != null
            && Time.time - m_lastMouseLeftUpTime > m_doubleClickDelay)
        {
            m_lastDoubleClickSelectionRoot = null;
            Logger.Log("Reset last double click selection root\n", Logger.DebugMask.MANIPS);
        }

        if (m_inputController.GetActiveInputModeName() == m_defaultInputModeName
             && m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left))
        {
            // The press snapshot taken here is what drags, selection clicks and push-pull read
            // until the release.
            m_pickInfo.Set(m_currentHoveredInfo);
            m_onMouseLeftButtonDownPos = UIMainController.Instance.Cursor.MousePosition;
            m_isOnMouseLeftButtonDownPosValid = true;

            if (m_currentManipMode == ManipMode.Ruler)
            {
                BeginRulerMeasure();
            }
        }

        if (m_inputController.GetActiveInputModeName() == m_defaultInputModeName && m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left))
        {
            m_isOnMouseLeftButtonDownPosValid = false;
            // On release, if shift is held during a drag, the clones are committed: a macro opens,
            // CloneSelectionCommand is issued, and the macro is closed by the drop in EndDragMove.
            // Without shift the clones are discarded.
            if (m_selectionIsCloned)
            {
                if (ShiftPressed())
                {
                    if (m_enableDrag)
                    {
                        m_commandManager.BeginMacroCommand();
                        m_commandManager.SetCommand<CloneSelectionCommand>();
                        Logger.Log("CloneSelectionCommand issued\n");
                        EndCloneSelection();
                    }
                }
                else
                {
                    DeleteSelectionClone();
                }
            }
            
            if (m_enableDrag)
            {
                m_enableDrag = false;
                if (m_currentManipMode == ManipMode.Move)
                {
                    EndDragMove();
                }
                else if (m_currentManipMode == ManipMode.Rotate)
                {
                    EndDragRotate();
                }
                else if (m_currentManipMode == ManipMode.Scale)
                {
                    EndDragUniformScale();
                }
            }
            else if (m_enableSquareSelection)
            {
                EndSquareSelection();
            }
            else if (m_currentManipMode == ManipMode.PushPull)
            {
                // A click that did not start on the gizmo is a selection click. A click on the
                // gizmo applies the push and clears the latch.
                if (m_pickInfo.manipGizmo == null)
                {
                    CheckSelection();
                }
                else
                {
                    //Event Segmentation logging:
                    _activityLogger.Log("scale_gizmo_clicked", true);

                    m_updatingPushPull = false;
                    m_pushPullGizmo.Apply();
                }
            }
            else if (m_currentManipMode == ManipMode.Ruler)
            {
                if (m_currentRuler != null)
                {
                    EndRulerMeasure();
                }
            }
            else if (m_currentManipMode == ManipMode.Align)
            {
                // A click while the gizmo is inactive leaves the mode. A click that misses the
                // gizmo is a selection click.
                if (!m_alignGizmo.IsActive())
                {
                    GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
                }
                else if (!m_alignGizmo.IsOverGizmo())
                {
                    CheckSelection();
                }
            }
            else if (m_currentManipMode == ManipMode.Spacing)
            {
                if (!m_spacingGizmo.IsActive())
                {
                    GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
                }
                else if (!m_spacingGizmo.IsOverGizmo())
                {
                    CheckSelection();
                }
            }
            else if (m_currentManipMode == ManipMode.MoveRuler)
            {
                EndMoveRuler();
            }
            else
            {
                CheckSelection();
            }

            // The press pick moves into m_lastPickInfo and the release time is stored for the
            // double-click expiry.
            m_lastPickInfo.Set(m_pickInfo);
            m_pickInfo.Reset();
            m_lastMouseLeftUpTime = Time.time;
        }
        else if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left, true))
        {
            // A release reported through the listener call with the extra true argument, when the
            // default-mode branch did not run, ends drags, rulers and square selection the same
            // way. It does no clone handling and no mode-specific clicks.
            m_isOnMouseLeftButtonDownPosValid = false;
            if (m_enableDrag)
            {
                m_enableDrag = false;
                if (m_currentManipMode == ManipMode.Move)
                {
                    EndDragMove();
                }
                else if (m_currentManipMode == ManipMode.Rotate)
                {
                    EndDragRotate();
                }
                else if (m_currentManipMode == ManipMode.Scale)
                {
                    EndDragUniformScale();
                }

            }
            if (m_currentManipMode == ManipMode.Ruler)
            {
                if (m_currentRuler != null)
                {
                    EndRulerMeasure();
                }
            }
            else if (m_currentManipMode == ManipMode.MoveRuler)
            {
                EndMoveRuler();
            }

            if (m_enableSquareSelection)
            {
                EndSquareSelection();
            }
        }


        if (m_inputController.GetActiveInputModeName() == m_defaultInputModeName)
        {
            if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left))
            {
                // A held button with no recorded press takes the press position from the cursor
                // now.
                if (!m_isOnMouseLeftButtonDownPosValid)
                {
                    m_onMouseLeftButtonDownPos = UIMainController.Instance.Cursor.MousePosition;
                    m_isOnMouseLeftButtonDownPosValid = true;
                }

                if (m_enableSquareSelection)
                {
                    UpdateSquareSelection();
                }
                else if (m_currentManipMode == ManipMode.Select)
                {
                    // In Select mode, a held press that moves more than sqrt(5) pixels (squared
                    // distance above 5) starts square selection.
                    if ((UIMainController.Instance.Cursor.MousePosition - m_onMouseLeftButtonDownPos).sqrMagnitude > 5.0f)
                    {
                        BeginSquareSelection();
                    }
                }
                else if (m_currentManipMode == ManipMode.PushPull && m_pushPullGizmo.IsActive())
                {
                    UpdatePushPull();
                }
                else if (m_currentManipMode == ManipMode.Ruler)
                {
                    UpdateRulerMeasure();
                    
                }
                else if (m_currentManipMode == ManipMode.Align || m_currentManipMode == ManipMode.Spacing)
                {
                    if ((UIMainController.Instance.Cursor.MousePosition - m_onMouseLeftButtonDownPos).sqrMagnitude > 5.0f)
                    {
                        BeginSquareSelection();
                    }
                }
                else
                {
                    UpdateDrag();
                }

                if (m_currentManipMode == ManipMode.Move && m_enableDrag)
                {
                    // Pressing shift during a move drag clones the selection once, selecting the
                    // pick first if it is unselected. Releasing either shift key mid-drag deletes
                    // the clone and runs another drag step for the originals.
                    if (!m_selectionIsCloned && ShiftPressed())
                    {
                        if (m_pickInfo.pickable != null && !m_pickInfo.pickable.Selected)
                        {
                            CheckSelection();
                        }
                        BeginCloneSelection();
                    }
                    
                    if ((m_selectionIsCloned
                       && m_inputEventListener.GetInputEvent(InputEventType.KeyUp, KeyCode.LeftShift)) ||
                        (m_selectionIsCloned
                       && m_inputEventListener.GetInputEvent(InputEventType.KeyUp, KeyCode.RightShift)))
                    {
                        DeleteSelectionClone();
                        UpdateDragMove();
                    }
                }
            }
            else if (m_inputEventListener.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left, true))
            {
                // Held-button updates outside the default input mode apply only to MoveRuler.
                if (m_currentManipMode == ManipMode.MoveRuler)
                {
                    UpdateMoveRuler();
                }
            }
            else if (m_currentManipMode == ManipMode.Move)
            {
                // In Move mode without a mouse drag, pressing an arrow key starts a keyboard drag
                // with the first selected node's pickable as the reference.
                if (!m_enableDrag)
                {
                    if (m_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.LeftArrow)
                        || m_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.RightArrow)
                        || m_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.UpArrow)
                        || m_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.DownArrow))
                    {
                        if (m_selectedNodes.Count > 0)
                        {
                            DragReferencePickable = m_selectedNodes[0].GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                            if (m_dragReferenceNode)
                            {
                                m_enableDrag = true;

                                m_dragReferenceWorldPosition = m_dragReferenceNode.Transform.position;
                                m_dragReferenceRightAxis = m_dragReferenceNode.Transform.right;
                                m_dragReferenceUpAxis = m_dragReferenceNode.Transform.up;
                                m_dragReferenceForwardAxis = m_dragReferenceNode.Transform.forward;


                                m_isDragMoveArrowKeyEnabled = true;
                                m_dragMoveArrowKeyStartTime = Time.time;

                                for (int i = 0; i < m_selectedNodes.Count; i++)
                                {
                                    DragableNode node = m_selectedNodes[i] as DragableNode;
                                    if (node == null || !node.OnDragBegin(m_dragReferenceNode))
                                    {
                                        Logger.LogError("Node : " + (node != null ? node.m_id.ToString() : "undefined") + " can't drag!\n", node);
                                    }
                                }
                            }
                        }
                    }
                }

                if (m_isDragMoveArrowKeyEnabled)
                {
                    // Speed ramps linearly from 0 to full over m_dragMoveArrowKeyAccDuration
                    // seconds from the first key press. Each frame moves by speed times
                    // smoothDeltaTime.
                    float deltaTime = Time.time - m_dragMoveArrowKeyStartTime;
                    float sensitivity = m_dragMoveArrowKeySensitivity;
                    if (deltaTime < m_dragMoveArrowKeyAccDuration)
                    {
                        sensitivity = Mathf.Lerp(0, m_dragMoveArrowKeySensitivity, deltaTime / m_dragMoveArrowKeyAccDuration);
                    }

                    Vector3 dirRight = Vector3.right;
                    Vector3 dirForward = Vector3.forward;
                    // Camera up and right are expressed in the reference pickable's local frame,
                    // and each is snapped to the larger of its local x or z component, keeping the
                    // sign. Up and down then move along the local horizontal axis closest to
                    // screen up, and left and right along the one closest to screen right.
                    if (m_dragReferencePickable != null)
                    {
                        Vector3 refCamUp = m_dragReferencePickable.Transform.InverseTransformDirection(m_cameraController.transform.up);
                        Vector3 refCamright = m_dragReferencePickable.Transform.InverseTransformDirection(m_cameraController.transform.right);

                        if (Mathf.Abs(refCamUp.x) > Mathf.Abs(refCamUp.z))
                        {
                            dirForward = Mathf.Sign(refCamUp.x) * Vector3.right;
                        }
                        else
                        {
                            dirForward = Mathf.Sign(refCamUp.z) * Vector3.forward;
                        }

                        if (Mathf.Abs(refCamright.x) > Mathf.Abs(refCamright.z))
                        {
                            dirRight = Mathf.Sign(refCamright.x) * Vector3.right;
                        }
                        else
                        {
                            dirRight = Mathf.Sign(refCamright.z) * Vector3.forward;
                        }
                    }

                    bool dragged = false;
                    if (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.LeftArrow)) // left
                    {
                        dragged = true;
                        UpdateDragMoveInDirection(-sensitivity * Time.smoothDeltaTime * dirRight);
                    }
                    if (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.RightArrow)) // right
                    {
                        dragged = true;
                        UpdateDragMoveInDirection(sensitivity * Time.smoothDeltaTime * dirRight);
                    }
                    if (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.UpArrow)) // up
                    {
                        dragged = true;
                        UpdateDragMoveInDirection(sensitivity * Time.smoothDeltaTime * dirForward);
                    }
                    if (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.DownArrow)) // down
                    {
                        dragged = true;
                        UpdateDragMoveInDirection(-sensitivity * Time.smoothDeltaTime * dirForward);
                    }
                    // Once no arrow key is held, the keyboard drag ends. All drags end, and a
                    // DropAtCommand with no new parent records the reference's final pose.
                    if (!dragged)
                    {
                        m_enableDrag = false;
                        m_isDragMoveArrowKeyEnabled = false;

                        Vector3 dragReferenceRight = m_dragReferenceNode.Transform.right;
                        Vector3 dragReferencePosition = m_dragReferenceNode.Transform.position;
                        Vector3 dragReferenceUp = m_dragReferenceNode.Transform.up;
                        DropSnapType dropSnapType = (m_dragReferenceNode as Item).Model.DropSnapType;
                        for (int i = 0; i < m_selectedNodes.Count; i++)
                        {
                            DragableNode node = m_selectedNodes[i] as DragableNode;
                            if (node != null)
                            {
                                node.OnDragEnd();
                            }
                        }

                        m_commandManager.SetCommand<DropAtCommand>(null, dragReferencePosition, dragReferenceUp, dragReferenceRight, m_dragReferenceNode, dropSnapType);
                    }
                }
            }
        }

        if (m_currentManipMode == ManipMode.Note)
        {
            UpdateNoteV2();
        }

        if (m_currentManipMode == ManipMode.Zone)
        {
            UpdateZoneCreation();
        }

        // delete and deleteWithBackspace pass true for deleteChildren, and deleteRootOnly passes
        // false.
        if (m_inputEventListener.GetInputEvent("delete") || m_inputEventListener.GetInputEvent("deleteWithBackspace"))
        {
            DeleteSelectedItems(true);
        }

        if (m_inputEventListener.GetInputEvent("deleteRootOnly"))
        {
            DeleteSelectedItems(false);
        }
    }

    private void LateUpdate()
    {
        if (m_currentManipMode == ManipMode.Ruler)
        {
            UIMainController.Instance.TooltipController.UITooltip = _localizer.Localize("guideline.3d.toolbar.rulers.tooltip");
        }
    }

    private bool ShiftPressed()
    {
        return m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.LeftShift) || m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.RightShift);
    }
}
