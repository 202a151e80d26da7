/*
 * A singleton Unity component that routes editor UI input into undoable commands, camera modes and
 * library requests. The library handlers store an item or guideline id and switch the input
 * controller to "itemCreation" or "guidelineImport". Update then polls those input events each
 * frame. On a click over a valid target, it places a reusable hidden dummy cube to work out the
 * position and rotation, issues a create or import command, and returns input to "default".
 * SetCurrentMode updates the older interface-mode state and wires edit-mode, view, undo and redo
 * buttons to this class's callbacks before the base mode switch. PickInfo is the mutable record of
 * one mouse pick that these steps read.
 */
using UnityEngine;
using System.Collections.Generic;

using LORREDOR.Command;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Commands;

[AddComponentMenu("Guideline3d/Managers/Guideline UI manager")]
public class GuidelineUIManager : UIModeManager
{
    /// <summary>
    /// Returns the instance that Awake registered, or null before any Awake has run.
    /// </summary>
    public static GuidelineUIManager GetInstance()
    {
        return m_instance;
    }

    protected void Awake()
    {
        // A second instance logs an error and destroys only itself. The first instance stays
        // registered, and the duplicate caches no manager references.
        if (GuidelineUIManager.m_instance != null)
        {
            Logger.LogError("Guideline UI manager must be a singleton!\n");
            UnityEngine.Object.Destroy(this);
            return;
        }
        GuidelineUIManager.m_instance = this;
        m_manipulationManager = ManipulationsManager.GetInstance();
        m_graphicsManager = GraphicsManager.GetInstance();
        // This is an explicit cast, so it throws if the main camera controller is some other
        // CameraController subclass.
        m_cameraController = (GuidelineCameraController)CameraController.Main;
        m_commandManager = CommandManager.GetInstance();
    }

    protected override void Start()
    {
        base.Start();

        // The first mode goes through the override below, so the UI listeners are wired before any
        // button is used.
        this.SetCurrentMode<SceneEditionUIMode>();
        // With no main InputController, m_inputEventListener stays null and Update returns at
        // once, so item creation and guideline import are never handled.
        if (InputController.Main)
        {
            m_inputController = InputController.Main;
            // The listener is registered for the two input modes that LibraryItemHandler and
            // LibraryGuidelineHandler switch to.
            m_inputEventListener = new LORREDOR.Input.InputEventListener(m_inputController, "itemCreation");
            m_inputEventListener.AddInputModeToListen("itemCreation");
            m_inputEventListener.AddInputModeToListen("guidelineImport");
        }
    }
	
	void Update()
	{
        if (m_inputEventListener == null)
            return;
            
        if (m_inputEventListener.GetInputEvent("createItem"))
		{
            PickInfo pickInfo = m_manipulationManager.GetMouseHoverPickInfo();
            // A click over empty space is ignored and input stays in itemCreation mode, so the
            // user can simply click again.
            if (pickInfo.pickable != null || pickInfo.snapCollider != null)
            {
                Logger.Log("Create item : " + m_itemToCreateId + " at : " + pickInfo.pickPoint + "\n");
                // The pickable's node is the parent whenever there is one; the snap collider's
                // node is used only when nothing pickable was hit.
                Node parentNode = null;
                if (pickInfo.pickable == null)
                    parentNode = pickInfo.snapCollider.Node;
                else
                    parentNode = pickInfo.pickable.Node;

                // The cube is created once and reused for every creation. It is only a helper for
                // computing a transform, and it is hidden and detached again after the command.
                if (m_dummyItem == null)
                {
                    GameObject cube = AssetManager.GetInstance().GetCube();
                    cube.name = "item_creator_dummy";
                    m_dummyItem = cube.GetComponent<Item>();
                    // A fresh ItemModel gives OnDrop and the later DropSnapType read a model to
                    // work on.
                    m_dummyItem.Model = new LORREDOR.Displayer.Items.Model.ItemModel();
                    m_dummyItem.AssetTransform = cube.transform.GetChild(0);
                }
                
                m_dummyItem.IsVisible = true;
                m_dummyItem.Parent = parentNode;
                m_dummyItem.Transform.position = pickInfo.pickPoint;
                m_dummyItem.Transform.rotation = Quaternion.identity;

                SnapCollider snapColliderToCreate = null;
                
                // When the parent's m_id is -1, the dummy is raised by 0.001 along world up before
                // it is oriented.
                if (parentNode.m_id == -1)
                    m_dummyItem.Transform.position += 0.001f * Vector3.up;

                // Orient cube :
                if (pickInfo.snapCollider != null)
                {
                    // When a snap collider is picked, the dummy keeps its identity rotation, and
                    // the collider itself is passed to the command.
                    snapColliderToCreate = pickInfo.snapCollider;
                }
                else
                {
                    if (pickInfo.pickable != null && pickInfo.pickable.IsSharingColliderWithSnapCollider)
                    {
                        snapColliderToCreate = pickInfo.pickable.SnapCollider;
                    }
                    else
                    {
                        // OnDrop runs before the up vector is read, so the alignment below starts
                        // from whatever orientation the drop gave.
                        m_dummyItem.OnDrop(DropSnapType.Default, parentNode);

                        // Orient +Y along pickNormal :
                        Vector3 dummyItemUpWS = m_dummyItem.Transform.up; 
                        // This is a shortest-arc rotation from the dummy's up to the surface
                        // normal. When the two are nearly opposite, the cross product is near zero
                        // and gives no usable axis, so a 180 degree flip about local X is used
                        // instead. Example: up (0,1,0) and normal (1,0,0) give dot 0, angle 90 and
                        // axis (0,0,-1), which turns up onto +X.
                        if (Vector3.Dot(dummyItemUpWS, pickInfo.pickNormal) > -1 + LORREDOR.Utils.MathUtils.dotEpsilon)
                        {
                            float angle = Vector3.Angle(dummyItemUpWS, pickInfo.pickNormal);
                            Vector3 axis = Vector3.Cross(dummyItemUpWS, pickInfo.pickNormal);
                            m_dummyItem.Transform.Rotate(axis, angle, Space.World);
                        }
                        else
                        {
                            m_dummyItem.Transform.Rotate(Vector3.right, 180, Space.Self);
                        }

                        // Orient +X along cam orientation :
                        Vector3 camDirInDummyItemFrame = m_dummyItem.Transform.InverseTransformDirection(CameraController.Main.transform.right); 
                        {
                            // This turns about local Y so that the local axis closest to the
                            // camera's right becomes the item's +X. Example: camera right in the
                            // item frame (0.2,0,0.9) has |z| > |x| and z > 0, so a -90 degree turn
                            // brings the old +Z into the +X slot.
                            if (Mathf.Abs(camDirInDummyItemFrame.x) > Mathf.Abs(camDirInDummyItemFrame.z))
                            {
                                if (camDirInDummyItemFrame.x < 0)
                                {
                                    m_dummyItem.Transform.Rotate(Vector3.up, 180, Space.Self);
                                }
                            }
                            else
                            {
                                if (camDirInDummyItemFrame.z > 0)
                                {
                                    m_dummyItem.Transform.Rotate(Vector3.up, -90, Space.Self);
                                }
                                else
                                {
                                    m_dummyItem.Transform.Rotate(Vector3.up, 90, Space.Self);
                                }
                            }
                        }

                        // If the world up direction is not close to the item's Y axis, rotate about Y to orient +Z along its projection in the XZ plane :
                        Vector3 normalInItemFrame = m_dummyItem.Transform.InverseTransformDirection(Vector3.up);
                        // World up in the item frame is unit length, so its XZ part has squared
                        // length sin² of the angle between world up and the item's Y. Example: on
                        // a wall the squared length is 1, so the turn below makes +Z point upward.
                        // On a floor it is about 0, so the camera-based heading is kept.
                        Vector3 normalInItemFrameInXZPlane = normalInItemFrame - normalInItemFrame.y * Vector3.up;
                        if (normalInItemFrameInXZPlane.sqrMagnitude > 0.5f) // Hysteresis to a 45 degree boundary ;
                        {
                            normalInItemFrameInXZPlane.Normalize();
                            Vector3 axisZ = Vector3.forward;
                            // Both vectors lie in the local XZ plane, so the cross product is
                            // along ±Y and this turn keeps +Y on the normal. When they are
                            // opposite, the axis degenerates, so a 180 degree turn about Y is used
                            // instead.
                            if (Vector3.Dot(axisZ, normalInItemFrameInXZPlane) > -1 + LORREDOR.Utils.MathUtils.dotEpsilon)
                            {
                                float angle = Vector3.Angle(axisZ, normalInItemFrameInXZPlane);
                                Vector3 axis = Vector3.Cross(axisZ, normalInItemFrameInXZPlane);
                                m_dummyItem.Transform.Rotate(axis, angle, Space.Self);
                            }
                            else
                            {
                                m_dummyItem.Transform.Rotate(Vector3.up, 180, Space.Self);
                            }
                        }
                    }
                }


                // The command gets the dummy's world pose, the parent, the model's drop snap type
                // and the snap collider. The snap collider is null whenever the orientation was
                // computed here.
                m_commandManager.SetCommand<CreateItemCommand>(m_itemToCreateId,
                    m_dummyItem.Transform.position,
                    m_dummyItem.Transform.rotation,
                    parentNode,
                    m_dummyItem.Model.DropSnapType,
                    true,
                    snapColliderToCreate);

                // back to default input configuration : 
                m_inputController.SetActiveInputMode("default");
                // Detaching and hiding the dummy after the command keeps it out of the parent's
                // hierarchy and out of view until the next creation.
                m_dummyItem.Parent = null;
                m_dummyItem.IsVisible = false;

                // X snap disable : 
                m_manipulationManager.EnableSnapColliderPicking = false;


                // After a successful creation, the UI always returns to Move manipulation.
                GetInstance().SetManipMode(ManipMode.Move);
            }
		}
        // Cancelling undoes the two switches made by LibraryItemHandler, but leaves
        // m_itemToCreateId as it was.
        if (m_inputEventListener.GetInputEvent("cancelItemCreation"))
        {
            // back to default input configuration : 
            m_inputController.SetActiveInputMode("default");
            m_manipulationManager.EnableSnapColliderPicking = false;
        }

        if (m_inputEventListener.GetInputEvent("importGuideline"))
        {
            // Manage guideline import : 
            PickInfo pickInfo = m_manipulationManager.GetMouseHoverPickInfo();
            // Only a pickable counts as a target for import; a snap collider alone is not enough.
            if (pickInfo.pickable != null)
            {
				// Only the 2D guideline type imports in 2D; any other value, including the empty
				// initial string, imports in 3D.
				if (m_guidelineType == Guideline_Type.guideline2D) {
					m_commandManager.SetCommand<Import2dGuidelineCommand> (m_guidelineToImportId, pickInfo.pickPoint, pickInfo.pickable.Node);
				} else {
					m_commandManager.SetCommand<Import3dGuidelineCommand> (m_guidelineToImportId, pickInfo.pickPoint, pickInfo.pickable.Node);
				}
                // Input returns to "default" only when something was hit. On a miss the mode stays
                // "guidelineImport", so the next click retries, although Move mode is still set
                // below.
                m_inputController.SetActiveInputMode("default");
            }
            GetInstance().SetManipMode(ManipMode.Move);
        }
    }

	/// <summary>
	/// The full type name of T must match an InterfaceMode member, ignoring case. Otherwise
	/// Enum.Parse throws before any listener is wired or the base switch runs.
	/// </summary>
	public override void SetCurrentMode<T>()
	{
        // The new LORREDOR.UI.Interface does not update the current UI.Interface. Old GUI finite state machine must be updated manually :
        UIMainController.Instance.interfaceMode.Value = (InterfaceMode) System.Enum.Parse(typeof(InterfaceMode), typeof(T).ToString(), true);
        Logger.Log("SetCurrentMode : " + UIMainController.Instance.interfaceMode.Value + "\n");


        // These listeners are registered again on every mode switch, pointing the shared UI
        // controller back at this manager's callbacks.
        UIMainController.Instance.SetEditModeListener(EditMode.Pan, SetPanCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Orbit, SetOrbitCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Walk, SetWalkCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Zoom, SetZoomMode);

        UIMainController.Instance.SetActionListener(ActionName.ViewPerspective, FocusOnScenePerspective);
        UIMainController.Instance.SetActionListener(ActionName.ViewFront, FocusOnSceneFront);
        UIMainController.Instance.SetActionListener(ActionName.ViewBack, FocusOnSceneBack);
        UIMainController.Instance.SetActionListener(ActionName.ViewLeft, FocusOnSceneLeft);
        UIMainController.Instance.SetActionListener(ActionName.ViewRight, FocusOnSceneRight);
        UIMainController.Instance.SetActionListener(ActionName.ViewTop, FocusOnSceneTop);

        UIMainController.Instance.SetActionListener(ActionName.Undo, Undo);
        UIMainController.Instance.SetActionListener(ActionName.Redo, Redo);
        // Activation functions decide whether a button is enabled: Undo and Redo need a non-empty
        // stack, and Unhide All needs at least one hidden node.
        UIMainController.Instance.SetActivationFunction(ActionName.Undo, ActivateUndoButton);
        UIMainController.Instance.SetActivationFunction(ActionName.Redo, ActivateRedoButton);
        UIMainController.Instance.SetActivationFunction(ActionName.UnhideAll, ActivateUnhideAllButton);

        base.SetCurrentMode<T>();
	}
	
    /// <summary>
    /// Zenject stores lazy wrappers here. The services are resolved on the first .Value access in
    /// GetItemInfoHandler.
    /// </summary>
    [Zenject.Inject, JetBrains.Annotations.UsedImplicitly]
    private void Init(
       Zenject.LazyInject<BrideBex> brideBex,
       Zenject.LazyInject<IItemSheetUrlProvider> itemSheetUrlProvider,
       Zenject.LazyInject<ISessionInfo> sessionInfo
    )
    {
        _brideBex = brideBex;
        _itemSheetUrlProvider = itemSheetUrlProvider;
        _sessionInfo = sessionInfo;
    }

    /// <summary>
    /// Each folder callback tags its list with a fixed key: "storeComponents", "catalog" or
    /// "userguidelines". Subscribers of OnListReceived tell the sources apart by that key. Null
    /// lists are dropped without raising the event.
    /// </summary>
    public void OnStoreComponentFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Store component items folders loaded - Time : " + Time.time + "\n", Logger.DebugMask.GUI);

        if (folderItems != null)
            OnListReceived?.Invoke("storeComponents", folderItems);
    }

    void OnCatalogFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Library items folders loaded - Time : " + Time.time + "\n", Logger.DebugMask.GUI);

        if (folderItems != null)
            OnListReceived?.Invoke("catalog", folderItems);
    }

    public void OnUserGuidelineFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Library user folder folders loaded - Time : " + Time.time + "\n", Logger.DebugMask.GUI);

        if (folderItems != null)
            OnListReceived?.Invoke("userguidelines", folderItems);
    }

    public event System.Action<string, List<IFolderItem>> OnListReceived;

    /// <summary>
    /// This issues the three folder requests, whose callbacks feed OnListReceived. It needs no
    /// earlier call beyond this component's own setup.
    /// </summary>
    public void InitLibrary()
    {
        Logger.Log("Init library - Time : " + Time.time + "\n", Logger.DebugMask.GUI);
        ServicesManager.GetInstance().GetCatalogFolders(OnCatalogFoldersReceived);
        ServicesManager.GetInstance().GetUserGuidelineFolders(OnUserGuidelineFoldersReceived);
        ServicesManager.GetInstance().GetStoreComponentFolders(OnStoreComponentFoldersReceived);
    }

    void Undo()
    {
        m_commandManager.Undo();
    }

    void Redo()
    {
        m_commandManager.Redo();
    }

    bool ActivateUndoButton()
    {
        return m_commandManager.GetUndoStack().Count != 0;
    }

    bool ActivateRedoButton()
    {
        return m_commandManager.GetRedoStack().Count != 0;
    }

    bool ActivateUnhideAllButton()
    {
        return SceneManager.GetInstance().AnyHiddenNodes();
    }

    /// <summary>
    /// The perspective button maps to the Custom view orientation; the other five map to fixed
    /// orientations.
    /// </summary>
    void FocusOnScenePerspective()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, true);
    }

    void FocusOnSceneFront()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Front, true);
    }

    void FocusOnSceneBack()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Back, true);
    }

    void FocusOnSceneLeft()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Left, true);
    }

    void FocusOnSceneRight()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Right, true);
    }

    void FocusOnSceneTop()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Top, true);
    }
    
    public void SetManipMode(ManipMode manipMode)
    {
        // m_currentUiMode is inherited from UIModeManager; the manipulation mode lives in the
        // active UI mode, not in this class.
        m_currentUiMode.SetManipMode(manipMode);
    }

    public bool ShowNotes
    {
        set
        {
            // These setters are write-only. In scene edition they go through the mode; otherwise
            // they go straight to the note manager or the graphics manager.
            if (m_currentUiMode is SceneEditionUIMode)
                (m_currentUiMode as SceneEditionUIMode).ShowNotes = value;
            else
                HUDNoteV2Manager.Instance.ShowNotes = value;
        }
    }

    public bool ShowBackground
    {
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
                (m_currentUiMode as SceneEditionUIMode).ShowBackground = value;
            else
                m_graphicsManager.ShowBackground = value;
        }
    }

    public bool ShowGrid
    {
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
                (m_currentUiMode as SceneEditionUIMode).ShowGrid = value;
            else
                m_graphicsManager.ShowGrid = value;
        }
    }

    public bool OverrideStarifyToggleState
    {
        get
        {
            // Outside scene edition the getter returns false, and the setter ignores the value.
            if (m_currentUiMode is SceneEditionUIMode)
                return (m_currentUiMode as SceneEditionUIMode).OverrideStarifyToggleState;
            else
                return false;
        }
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
                (m_currentUiMode as SceneEditionUIMode).OverrideStarifyToggleState = value;
        }
    }

    public void SynchUIManipMode()
    {
        // This pulls the manipulation manager's current mode into the UI mode, so the UI matches
        // after input modes change.
        SetManipMode(m_manipulationManager.ManipMode);
    }

    public void SetPreviouslySelectedRadioButton()
    {
        UIMainController.Instance.editMode.RestorePreviousValue();
    }

	public void SelectPanCameraModeRadioButton()
	{
        // The flag makes SetPanCameraMode, the Pan listener, skip enabling pan for this one forced
        // event and then clear itself. The radio button and cursor change without the camera mode
        // being enabled again.
        m_disablePanCameraModeCallbackOnce = true;
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
        UIMainController.Instance.Cursor.SetCursor("cameraPan");
    }
		
	public void SelectOrbitCameraModeRadioButton()
	{
        // Same one-shot suppression as the pan selection, applied to the Orbit listener.
        m_disableOrbitCameraModeCallbackOnce = true;
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
        UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
    }
	
	public void SetPanCameraMode()
	{
        // On a normal call pan is enabled; when suppression is pending, only the flag is cleared.
        if (!m_disablePanCameraModeCallbackOnce)
        {
            m_cameraController.PanCameraEnabled = true;
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }
        else
        {
            m_disablePanCameraModeCallbackOnce = false;
        }
	}
	
	public void SetOrbitCameraMode()
	{
        if (!m_disableOrbitCameraModeCallbackOnce)
        {
            m_cameraController.OrbitCameraEnabled = true;
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }
        else
        {
            m_disableOrbitCameraModeCallbackOnce = false;
        }
    }

    /// <summary>
    /// Walk and zoom have no suppression flag, so every Walk or Zoom event enables the camera mode.
    /// </summary>
    public void SetWalkCameraMode()
    {
        m_cameraController.WalkCameraEnabled = true;
        UIMainController.Instance.Cursor.SetCursor("cameraWalk");
    }
		
	public void SetZoomMode()
	{
        m_cameraController.ZoomCameraEnabled = true;
        UIMainController.Instance.Cursor.SetCursor("cameraZoom");
    }

	public void SynchPanCameraMode()
	{
        // The Synch methods force the event without setting a suppression flag, so the listener
        // runs and enables that camera mode.
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
    }
	
	public void SynchOrbitCameraMode()
	{
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
	}

    public void SynchWalkCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
    }

    public void SynchZoomCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
    }

    /// <summary>
    /// This starts item creation. It switches to the input mode Update polls for "createItem", and
    /// enables snap-collider picking, which a completed creation or a cancel turns off again.
    /// </summary>
    public void LibraryItemHandler(string itemExtId, string itemType)
    {
        m_itemToCreateId = itemExtId;

        m_inputController.SetActiveInputMode("itemCreation");
        UIMainController.Instance.Cursor.SetCursor("createItem");
        m_manipulationManager.EnableSnapColliderPicking = true; // X Snap enable
    }

    public void LibraryGuidelineHandler(string itemExtId, string itemType)
    {
        // The id and type are kept for Update's importGuideline branch, which uses the type to
        // choose 2D or 3D import.
        m_guidelineToImportId = itemExtId;
        m_guidelineType = itemType;

        m_inputController.SetActiveInputMode("guidelineImport");
        UIMainController.Instance.Cursor.SetCursor("createItem");
    }

    public void LibraryStoreComponentHandler(string itemId, string itemType)
    {
        // The id is forwarded only when a callback has been assigned; otherwise the selection is
        // dropped.
        OnSelectStoreComponentToImportCallback?.Invoke(itemId);
    }

    public System.Action<string> OnSelectStoreComponentToImportCallback;

    public void ReplaceItemHandler(string itemExtId, string itemType)
    {
        // Replacement runs only with at least one selected node. It also leaves item creation mode
        // if it was active, so a pending creation click does not fire afterwards.
        if (m_manipulationManager.SelectedNodes.Count > 0)
        {
            m_commandManager.SetCommand<ReplaceCommand>(itemExtId);

            if (m_inputController.IsInputModeActive("itemCreation"))
            {
                m_inputController.SetActiveInputMode("default");
                GetInstance().SynchUIManipMode();
            }

            if (m_manipulationManager.EnableSnapColliderPicking)
                m_manipulationManager.EnableSnapColliderPicking = false;
        }
    }

    public void ReplaceGuideline2dHandler(string itemExtId, string itemType)
    {
        List<Node> selectedNodes = m_manipulationManager.SelectedNodes;
        // This needs exactly one selected node. The macro groups the delete and the import so that
        // a single undo reverses both.
        if (selectedNodes.Count == 1)
        {
            Node selectedNode = selectedNodes[0];

            m_commandManager.BeginMacroCommand();
            
            // Delete Selected Guideline :
            m_commandManager.SetCommand<DeleteCommand>(true);

            // Import New Guideline :
            m_commandManager.SetCommand<Import2dGuidelineCommand>(itemExtId, selectedNode.Transform.position, selectedNode.Parent);

            m_commandManager.EndMacroCommand();

            if (m_inputController.IsInputModeActive("itemCreation"))
            {
                m_inputController.SetActiveInputMode("default");
                GetInstance().SynchUIManipMode();
            }
        }
    }

    public void GetItemInfoHandler(string itemExtId)
    {
        Logger.Log("navigate to item " + itemExtId);
        // The URL is built from the client base URL and the item id. The display path reports
        // failure through a notification, while the system shell path logs any exception.
        var url = _itemSheetUrlProvider.Value.GetUrl(_sessionInfo.Value.ClientBaseUrl, itemExtId);
        if (_sessionInfo.Value.UseLORREDORDisplay)
        {
            if (!_brideBex.Value.OpenUrl(url))
            {
                NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.displayApp.NotFoundWhenCheckingItemSheet"));
            }
        }
        else
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });   // handed to the desktop, as under Mono
            }
            catch (System.Exception e)
            {
                Logger.LogError("Failed to open url with the browser : " + url + "\n" + e);
            }
        }
    }

    private InputController m_inputController;
    /// <summary>
    /// Set by the first Awake and read through GetInstance.
    /// </summary>
    private static GuidelineUIManager m_instance;

    private ManipulationsManager m_manipulationManager;
    private GraphicsManager m_graphicsManager;
	private GuidelineCameraController m_cameraController;
    private CommandManager m_commandManager;
	private bool m_overrideCursorOverUI;
    private bool m_disablePanCameraModeCallbackOnce;
    private bool m_disableOrbitCameraModeCallbackOnce;

    Zenject.LazyInject<BrideBex> _brideBex;
    Zenject.LazyInject<IItemSheetUrlProvider> _itemSheetUrlProvider;
    Zenject.LazyInject<ISessionInfo> _sessionInfo; 

    private LORREDOR.Input.InputEventListener m_inputEventListener;

    /// <summary>
    /// Created lazily on the first creation click and reused afterwards.
    /// </summary>
    private Item m_dummyItem;

    /// <summary>
    /// These stay "-1" until a library handler stores a real id.
    /// </summary>
    private string m_itemToCreateId = "-1";
    private string m_guidelineToImportId = "-1";
    private string m_guidelineType = string.Empty;
    private string m_toggleEnabledState = "On";
    private string m_toggleDisabledState = "Off";
}

[System.Serializable]
public class PickInfo
{
    public PickInfo()
    {
        collider = null;
        pickable = null;
        pickableCollider = null;
        snapable = null;
        snapCollider = null;
        manipGizmo = null;
        pickPoint = Vector3.zero;
        pickNormal = Vector3.zero;
        triangleIndex = 0;
    }
	
	public PickInfo(PickInfo pickInfo)
	{
        // Reference fields are copied as references, so both objects share the same hit
        // components, while the Vector3 values are copied.
        collider = pickInfo.collider;
        pickable = pickInfo.pickable;
        pickableCollider = pickInfo.pickableCollider;
        snapable = pickInfo.snapable;
        snapCollider = pickInfo.snapCollider;
        manipGizmo = pickInfo.manipGizmo;
		pickPoint = pickInfo.pickPoint;
		pickNormal = pickInfo.pickNormal;
        triangleIndex = pickInfo.triangleIndex;
    }
	
    /// <summary>
    /// This is the same copy, done in place, so code already holding this instance sees the new
    /// pick.
    /// </summary>
    public void Set(PickInfo pickInfo)
    {
        collider = pickInfo.collider;
        pickable = pickInfo.pickable;
        pickableCollider = pickInfo.pickableCollider;
        snapable = pickInfo.snapable;
        snapCollider = pickInfo.snapCollider;
        manipGizmo = pickInfo.manipGizmo;
		pickPoint = pickInfo.pickPoint;
		pickNormal = pickInfo.pickNormal;
        triangleIndex = pickInfo.triangleIndex;
    }

    /// <summary>
    /// Only the references are cleared; pickPoint, pickNormal and triangleIndex keep their last
    /// values, so a reset pick is recognised by its null references.
    /// </summary>
    public void Reset()
    {
        collider = null;
        pickable = null;
        pickableCollider = null;
        snapable = null;
        snapCollider = null;
        manipGizmo = null;
    }

    public CustomCollider collider;
    public Pickable pickable;
    public PickableCollider pickableCollider;
    public Snapable snapable;
    public SnapCollider snapCollider;
    public ManipGizmo manipGizmo;
    public Vector3 pickPoint;
	public Vector3 pickNormal;
    public int triangleIndex;
}
