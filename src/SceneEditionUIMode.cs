/*
 * Runs the scene-editing user interface mode. It wires toolbar actions, edit-mode changes and
 * toggles to the command, manipulation, snap and graphics managers, then polls named input events
 * each frame and turns them into edit modes, camera views, toggle flips and commands. Awake
 * resolves the singletons and the input listener, Init receives injected services, and Start
 * subscribes to multi-variant selection changes. Enable registers the listeners and pushes the
 * current toggle states to the UI. Exports are held behind a save prompt when the scene has
 * unsaved changes, and application quit is intercepted to offer saving first.
 */
using UnityEngine;
using LORREDOR.UI.Interface;
using System.Collections;
using CommonEnums;
using LORREDOR.Input;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using System.Collections.Generic;
using GuidelineTypes;
using JetBrains.Annotations;
using Zenject;
using Action = System.Action;

public class SceneEditionUIMode : UIMode
{
    /// <summary>
    /// Called by Zenject during injection. The session info is a LazyInject, so it is resolved only
    /// when `.Value` is first read, which here happens inside Update, the exports and the property
    /// bag.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(ExportHandlerFactory exportHandlerFactory, LazyInject<ISessionInfo> sessionInfo)
    {
        _exportHandlerFactory = exportHandlerFactory;
        _sessionInfo = sessionInfo;
    }

    /// <summary>
    /// Built in Awake on the "default" input mode, with "cameraNav" and "rescaleItem" added. Every
    /// shortcut name polled in Update is looked up through it.
    /// </summary>
    private InputEventListener m_inputEventListener;
    private GuidelineUIManager m_guidelineUIManager;
    private ManipulationsManager m_manipulationManager;
    private CommandManager _commandManager;
    private SnapManager m_snapManager;
    private GraphicsManager m_graphicsManager;
    private GuidelineCameraController m_cameraController;
    /// <summary>
    /// Set to true by the Left, Right, Top and Back view shortcuts. The next FrontView event is
    /// then swallowed (the flag is cleared instead of refocusing), so one FrontView event after a
    /// side view does nothing.
    /// </summary>
    private bool m_overrideFrontViewShortcutEvent = false;
    /// <summary>
    /// A one-shot flag set by the OverrideStarifyToggleState setter. StarifyPressed and
    /// StarifyUnpressed skip issuing the command while it is true, then clear it. This lets the UI
    /// toggle be changed without running StarifySelectionCommand.
    /// </summary>
    private bool m_overrideStarifyToggleState;
    /// <summary>
    /// Set only when the user declines to save on quit. The second OnApplicationQuit call can then
    /// pass without showing the save prompt again.
    /// </summary>
    private bool m_allowQuitting;
    private ExportHandlerFactory _exportHandlerFactory;
    private LazyInject<ISessionInfo> _sessionInfo;
    /// <summary>
    /// Holds the last list reported by the validator and is stored by reference. It stays null
    /// until the first SelectionValidityChanged event, and Update checks both null and Count before
    /// acting on "nextVariant".
    /// </summary>
    private List<Node> _selectedMultiVariantItems;

    protected override void Awake()
    {
        base.Awake();

        // Each lookup runs only while the field is still null, so a value assigned before Awake is
        // kept.
        if (m_guidelineUIManager == null)
        {
            m_guidelineUIManager = GuidelineUIManager.GetInstance();
        }

        if (m_manipulationManager == null)
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }

        if (_commandManager == null)
        {
            _commandManager = CommandManager.GetInstance();
        }

        if (m_cameraController == null)
        {
            // Explicit cast: a main camera controller of another type throws InvalidCastException
            // here, while a null Main leaves the field null.
            m_cameraController = (GuidelineCameraController)CameraController.Main;
        }

        if (m_snapManager == null)
        {
            m_snapManager = SnapManager.GetInstance();
        }

        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }

        // A new listener is created on every Awake, with no null check like the managers above.
        m_inputEventListener = new InputEventListener(InputController.Main, "default");
        m_inputEventListener.AddInputModeToListen("cameraNav");
        m_inputEventListener.AddInputModeToListen("rescaleItem");
    }

    /// <summary>
    /// Maps a toggle change to the matching show/hide or enable/disable call. Each `if` compares
    /// the single `name`, so at most one branch in each block runs. Toggles not listed here, such
    /// as Focal, ShowCamera and ShowTurnover, are ignored by this handler.
    /// </summary>
    void EvaluateToggle(ToggleName name, bool state)
    {
        if (state)
        {
            if (name == ToggleName.Snap) EnableSnap();
            if (name == ToggleName.ShowGrid) ShowGridInternal();
            if (name == ToggleName.ShowBackground) ShowBackgroundInternal();
            if (name == ToggleName.ShowRulers) ShowRulers();
            if (name == ToggleName.ShowAnnotations) ShowNotesInternal();
            // Starify goes through StarifyPressed and StarifyUnpressed, which may skip the command
            // when the override flag is set.
            if (name == ToggleName.Starify) StarifyPressed();
        }
        else
        {
            if (name == ToggleName.Snap) DisableSnap();
            if (name == ToggleName.ShowGrid) HideGridInternal();
            if (name == ToggleName.ShowBackground) HideBackgroundInternal();
            if (name == ToggleName.ShowRulers) HideRulers();
            if (name == ToggleName.ShowAnnotations) HideNotes();
            if (name == ToggleName.Starify) StarifyUnpressed();
        }
    }

    void Start()
    {
        // The handler stays subscribed for the object's lifetime. Disable does not remove it, so
        // the cached selection keeps tracking changes while the mode is inactive.
        MultiVariantItemSelectionValidator.GetInstance().SelectionValidityChanged += OnSelectionValidityChanged;
    }

    private void OnSelectionValidityChanged(List<Node> selectedMultiVariantItems)
    {
        _selectedMultiVariantItems = selectedMultiVariantItems;
    }

    /// <summary>
    /// Registration order matters here. Action and edit-mode listeners come first, then
    /// EvaluateToggle is subscribed, then each toggle is pushed with the state read from its owning
    /// manager, so the UI matches the scene. The manipulation mode is synchronised next, and
    /// base.Enable runs last.
    /// </summary>
    public override void Enable()
    {
        UIMainController.Instance.SetActionListener(ActionName.Delete, DeleteSelectedItems);
        UIMainController.Instance.SetActionListener(ActionName.DeleteOnlyParent, DeleteSelectedItemsParentOnly);
        UIMainController.Instance.SetActionListener(ActionName.Group, GroupSelection);
        UIMainController.Instance.SetActionListener(ActionName.UnGroup, UnGroupSelection);
        UIMainController.Instance.SetActionListener(ActionName.HideSelected, HideSelection);
        UIMainController.Instance.SetActionListener(ActionName.HideUnselected, HideOthers);
        UIMainController.Instance.SetActionListener(ActionName.UnhideAll, UnhideAll);
        UIMainController.Instance.SetActionListener(ActionName.Freeze, LockSelection);
        UIMainController.Instance.SetActionListener(ActionName.UnfreezeAll, UnlockAll);
        

        UIMainController.Instance.SetActionListener(ActionName.CompositeSave, BuildComposite);
        UIMainController.Instance.SetActionListener(ActionName.CompositeBreak, Breakcomposite);

        UIMainController.Instance.SetActionListener(ActionName.RotateAxis, RotateAxis);
        UIMainController.Instance.SetActionListener(ActionName.SnapShot, TakeSnapShot);
        UIMainController.Instance.SetActionListener(ActionName.Export3D, Export3DPopup);
        UIMainController.Instance.SetActionListener(ActionName.CreateFloorPlan, CreateModelablePointOfSale);
        UIMainController.Instance.SetActionListener(ActionName.ImportItems, ShowImportItemsPanel);

        // Lambdas adapt methods that are not plain parameterless Actions, or calls on another
        // object, to the listener signature.
        UIMainController.Instance.SetActionListener(ActionName.Save, delegate() { SceneManager.GetInstance().Save(); });
        UIMainController.Instance.SetActionListener(ActionName.ExportPDF, delegate() { PDFExportPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.ExportXLS, delegate () { ExcelExportPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.ExportPNG, delegate () { PNGExportPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.ExportPPT, delegate() { PPTExportPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.BluePrintExport, delegate () { BlueprintExportPopup(); });        
        UIMainController.Instance.SetActionListener(ActionName.Help, delegate() { HelpPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.Settings, delegate () { SettingsPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.Whatsnew, delegate () { WhatsNewPopup(); });
        UIMainController.Instance.SetActionListener(ActionName.Warnings, delegate () { WarningsPopup(); });

        UIMainController.Instance.SetEditModeListener(EditMode.SelectTool, SetSelectManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Move, SetMoveManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Rotate, SetRotateManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Scale, SetScaleManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.PutToScale, SetPutToScaleManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.AddRuler, SetRulerManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.AddAnnotation, SetNoteManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Align, SetAlignManipMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Space, SetSpacingManipMode);


        // Subscribed before the TriggerToggle calls below, so any toggle event they raise reaches
        // EvaluateToggle, which reapplies the states just read from the managers.
        UIMainController.Instance.OnToggleChanged += EvaluateToggle;

        UIMainController.Instance.TriggerToggle(ToggleName.Snap, m_snapManager.IsSnapEnabled);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, m_graphicsManager.ShowGrid);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, m_graphicsManager.ShowBackground);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, HUDRuler.ShowRulers);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, HUDNoteV2Manager.Instance.ShowNotes);
        // Starify is always reset to off when the mode is enabled, whatever its previous UI state.
        UIMainController.Instance.TriggerToggle(ToggleName.Starify, false);
        
        // Brings the UI's displayed manipulation mode in line with the manipulation manager after
        // the listeners are in place.
        m_guidelineUIManager.SynchUIManipMode();

        base.Enable();
    }

    public override void Disable()
    {
        // Only the toggle subscription is undone here. The action and edit-mode listeners set in
        // Enable are left registered as they are.
        UIMainController.Instance.OnToggleChanged -= EvaluateToggle;
        base.Disable();
    }

    /// <summary>
    /// Polls every shortcut once per frame. The separate `if` blocks are independent, so several
    /// can fire in the same frame. The view shortcuts form an else-if chain, so only the first
    /// match in the order Perspective, Front, Left, Right, Top, Back is handled per frame.
    /// </summary>
    protected override void Update()
    {
        // Routed through SetManipMode so the edit mode and cursor change together.
        if (m_inputEventListener.GetInputEvent("selectManipMode")) SetManipMode(ManipMode.Select);
        if (m_inputEventListener.GetInputEvent("moveManipMode")) SetManipMode(ManipMode.Move);
        if (m_inputEventListener.GetInputEvent("rotateManipMode")) SetManipMode(ManipMode.Rotate);
        if (m_inputEventListener.GetInputEvent("scaleManipMode")) SetManipMode(ManipMode.PushPull);
        if (m_inputEventListener.GetInputEvent("alignManipMode")) SetManipMode(ManipMode.Align);
        if (m_inputEventListener.GetInputEvent("spacingManipMode")) SetManipMode(ManipMode.Spacing);

        if (m_inputEventListener.GetInputEvent("panCameraMode")) 
        {
            // Camera navigation modes change the edit mode and cursor directly; the manipulation
            // manager is not touched here.
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }
        if (m_inputEventListener.GetInputEvent("orbitCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }
        if (m_inputEventListener.GetInputEvent("walkCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
            UIMainController.Instance.Cursor.SetCursor("cameraWalk");
        }
        if (m_inputEventListener.GetInputEvent("zoomCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
            UIMainController.Instance.Cursor.SetCursor("cameraZoom");
        }

        // Called without a state argument, unlike the show/hide toggles below, which pass an
        // explicit negated state.
        if (m_inputEventListener.GetInputEvent("toggleFieldOfView")) UIMainController.Instance.TriggerToggle(ToggleName.Focal);

        // PerspectiveView is tested before FrontView, so pressing it neither focuses Front nor
        // clears m_overrideFrontViewShortcutEvent.
        if (m_inputEventListener.GetInputEvent("PerspectiveView")) m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom);
        else if (m_inputEventListener.GetInputEvent("FrontView"))
        {
            // Example: a LeftView event sets the flag and focuses Left. The next FrontView event
            // only clears the flag, and a second FrontView event then focuses Front.
            if (!m_overrideFrontViewShortcutEvent)
                m_cameraController.FocusOnScene(CameraController.ViewOrientation.Front);
            else
                m_overrideFrontViewShortcutEvent = false;
        }
        else if (m_inputEventListener.GetInputEvent("LeftView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Left);
        }
        else if (m_inputEventListener.GetInputEvent("RightView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Right);
        }
        else if (m_inputEventListener.GetInputEvent("TopView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Top);
        }
        else if (m_inputEventListener.GetInputEvent("BackView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Back);
        }

        // Each flip reads the current value from the owning component, not from the UI toggle, and
        // passes its negation. If both already agree, the UI follows the real state.
        if (m_inputEventListener.GetInputEvent("toggleRulers")) UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, !HUDRuler.ShowRulers);

        if (m_inputEventListener.GetInputEvent("addRuler")) UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddRuler);

        if (m_inputEventListener.GetInputEvent("toggleNotes")) UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, !HUDNoteV2Manager.Instance.ShowNotes);

        if (m_inputEventListener.GetInputEvent("addNote")) UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddAnnotation);

        // Reads the grid state through GraphicsManager.GetInstance() rather than the cached
        // m_graphicsManager; both are the same singleton unless the field was preset before Awake.
        if (m_inputEventListener.GetInputEvent("toggleGrid")) UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, !GraphicsManager.GetInstance().ShowGrid);

        if (m_inputEventListener.GetInputEvent("toggleSnap")) UIMainController.Instance.TriggerToggle(ToggleName.Snap, !m_snapManager.IsSnapEnabled);

        if (m_inputEventListener.GetInputEvent("toggleBackground")) UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, !m_graphicsManager.ShowBackground);
            
        if (m_inputEventListener.GetInputEvent("toggleStarify")) UIMainController.Instance.TriggerToggle(ToggleName.Starify);

        if (m_inputEventListener.GetInputEvent("buildComposite")) BuildComposite();
        if (m_inputEventListener.GetInputEvent("breakComposite")) Breakcomposite();
        if (m_inputEventListener.GetInputEvent("takeSnapShot")) TakeSnapShot();
        if (m_inputEventListener.GetInputEvent("rotateAxis")) RotateAxis();
        if (m_inputEventListener.GetInputEvent("groupSelection")) GroupSelection();
        if (m_inputEventListener.GetInputEvent("ungroupSelection")) UnGroupSelection();
        if (m_inputEventListener.GetInputEvent("hideSelected")) HideSelection();
        if (m_inputEventListener.GetInputEvent("hideOthers")) HideOthers();
        if (m_inputEventListener.GetInputEvent("unhideAll")) UnhideAll();
        if (m_inputEventListener.GetInputEvent("lockSelected")) LockSelection();
        if (m_inputEventListener.GetInputEvent("unlockAll")) UnlockAll();
        if (m_inputEventListener.GetInputEvent("showCameraPanel")) UIMainController.Instance.TriggerToggle(ToggleName.ShowCamera);

        // `&&` short-circuits, so `_sessionInfo.Value` is resolved only when the shortcut actually
        // fires. The turnover panel is not opened when the session reports IsV5.
        if (m_inputEventListener.GetInputEvent("showTurnoverPanel") && !_sessionInfo.Value.IsV5)
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowTurnover);
        }

        // The null check must come before Count. The list is null until the validator has raised
        // its event at least once.
        if (m_inputEventListener.GetInputEvent("nextVariant") && _selectedMultiVariantItems != null && _selectedMultiVariantItems.Count > 0)
        {
            SetNextVariant();
        }
    }

    
    /// <summary>
    /// Most cases only set the edit mode (with forced events) and the cursor. The manipulation
    /// manager is updated by the EditMode listeners registered in Enable, for example
    /// EditMode.Scale to SetScaleManipMode, which sets PushPull. Zone and any unlisted mode have no
    /// EditMode here, so they set m_manipulationManager directly.
    /// </summary>
    public override void SetManipMode(ManipMode manipMode)
    {
        switch (manipMode)
        {
            case ManipMode.Select:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;
            case ManipMode.Move:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Move);
                UIMainController.Instance.Cursor.SetCursor("move");
                break;
            case ManipMode.Rotate:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Rotate);
                UIMainController.Instance.Cursor.SetCursor("rotate");
                break;
            case ManipMode.PushPull:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Scale);
                UIMainController.Instance.Cursor.SetCursor("scale");
                break;
            // The ruler tool uses the plain "select" cursor, unlike Note, which has its own.
            case ManipMode.Ruler:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddRuler);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;
            case ManipMode.Note:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddAnnotation);
                UIMainController.Instance.Cursor.SetCursor("note");
                break;
            case ManipMode.Zone:
                UIMainController.Instance.Cursor.SetCursor("zone");
                m_manipulationManager.ManipMode = ManipMode.Zone;
                break;
            case ManipMode.Align:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Align);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;
            case ManipMode.Spacing:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Space);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;
            // Reached for modes such as PutToScale. The edit mode is left unchanged, so the UI's
            // edit-mode selection is not updated by this path.
            default:
                UIMainController.Instance.Cursor.SetCursor("select");
                m_manipulationManager.ManipMode = manipMode;
                break;
        }
    }
    #region --- ACTIONS ---
    /// <summary>
    /// The action handlers below mostly delegate to CommandManager.SetCommand with a command type.
    /// Any selection the command needs is not passed from here, except for SetNextVariant.
    /// </summary>
    private void RotateAxis()
    {
        _commandManager.SetCommand<RotateAxisCommand>();
    }

    private void SetSelectManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Select;
        UIMainController.Instance.Cursor.SetCursor("select");
    }
    private void SetMoveManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Move;
        UIMainController.Instance.Cursor.SetCursor("move");
    }
    private void SetRotateManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Rotate;
        UIMainController.Instance.Cursor.SetCursor("rotate");
    }
    private void SetScaleManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.PushPull;
        UIMainController.Instance.Cursor.SetCursor("scale");
    }
    /// <summary>
    /// Unlike its neighbours, this handler leaves the cursor as it was.
    /// </summary>
    private void SetPutToScaleManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.PutToScale;
    }
    private void SetRulerManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Ruler;
        UIMainController.Instance.Cursor.SetCursor("select");

        // Rulers are forced visible so the ones being placed can be seen. The toggle is triggered
        // only when they are hidden, which avoids a redundant toggle event.
        if (!HUDRuler.ShowRulers) UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, true);
    }
    private void SetNoteManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Note;
        UIMainController.Instance.Cursor.SetCursor("note");

        // Same reasoning as the ruler mode: annotations are shown before note placement begins.
        if (!HUDNoteV2Manager.Instance.ShowNotes) UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, true);
    }

    /// <summary>
    /// Example: OverrideStarifyToggleState is set to true while the UI toggle is off. The flag
    /// becomes true and the toggle is triggered on. If that reaches here, the command is skipped
    /// and the flag reset, so the UI changes without starifying the selection.
    /// </summary>
    private void StarifyPressed()
    {
        if(!m_overrideStarifyToggleState)
            _commandManager.SetCommand<StarifySelectionCommand>(true);

        // Cleared in every case, so the override affects at most one press or unpress.
        m_overrideStarifyToggleState = false;
    }
    private void StarifyUnpressed()
    {
        if (!m_overrideStarifyToggleState)
            _commandManager.SetCommand<StarifySelectionCommand>(false);

        m_overrideStarifyToggleState = false;
    }

    private void SetAlignManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Align;
        UIMainController.Instance.Cursor.SetCursor("select");
    }

    private void SetSpacingManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Spacing;
        UIMainController.Instance.Cursor.SetCursor("select");
    }

    /// <summary>
    /// The boolean distinguishes a full delete (true) from the parent-only delete used by
    /// DeleteSelectedItemsParentOnly (false).
    /// </summary>
    private void DeleteSelectedItems()
    {
        m_manipulationManager.DeleteSelectedItems(true);
    }

    private void DeleteSelectedItemsParentOnly()
    {
        m_manipulationManager.DeleteSelectedItems(false);
    }

    private void GroupSelection()
    {
        _commandManager.SetCommand<GroupCommand>();
    }

    private void UnGroupSelection()
    {
        _commandManager.SetCommand<UngroupCommand>();
    }

    private void HideSelection()
    {
        _commandManager.SetCommand<HideSelectionCommand>();
    }

    private void HideOthers()
    {
        _commandManager.SetCommand<HideOthersCommand>();
    }

    private void UnhideAll()
    {
        _commandManager.SetCommand<UnhideAllCommand>();
    }

    private void LockSelection()
    {
        _commandManager.SetCommand<LockCommand>();
    }

    private void UnlockAll()
    {
        _commandManager.SetCommand<UnlockAllCommand>();
    }

    private void SetNextVariant()
    {
        // Passes the list last received from MultiVariantItemSelectionValidator by reference.
        // Update guarantees it is non-empty when invoked from the shortcut; the command is run
        // through CommandManager like the other actions.
        _commandManager.SetCommand<SetNextVariantCommand>(_selectedMultiVariantItems);
    }

    private void BuildComposite()
    {
        // Building a composite goes straight to SceneManager, not through CommandManager as
        // breaking one does.
        SceneManager.GetInstance().SaveSelectionAsComposite();
    }

    private void Breakcomposite()
    {
        _commandManager.SetCommand<BreakCompositeCommand>();
    }

    private void EnableSnap()
    {
        m_snapManager.IsSnapEnabled = true;
    }

    private void DisableSnap()
    {
        m_snapManager.IsSnapEnabled = false;
    }

    /// <summary>
    /// The setter writes the graphics manager and also pushes the value to the UI toggle. Through
    /// EvaluateToggle, this may write the same value a second time via ShowGridInternal or
    /// HideGridInternal.
    /// </summary>
    public bool ShowGrid
    {
        get
        {
            return m_graphicsManager.ShowGrid;
        }
        set
        {
            m_graphicsManager.ShowGrid = value;
            UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, value);
        }
    }

    private void ShowGridInternal()
    {
        m_graphicsManager.ShowGrid = true;
    }

    private void HideGridInternal()
    {
        m_graphicsManager.ShowGrid = false;
    }

    public bool ShowBackground
    {
        get { return m_graphicsManager.ShowBackground; }
        set { m_graphicsManager.ShowBackground = value; UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, value); }
    }

    private void ShowBackgroundInternal()
    {
        m_graphicsManager.ShowBackground = true;
    }

    private void HideBackgroundInternal()
    {
        m_graphicsManager.ShowBackground = false;
    }

    private void ShowRulers()
    {
        HUDRuler.ShowRulers = true;
    }

    private void HideRulers()
    {
        HUDRuler.ShowRulers = false;
    }

    /// <summary>
    /// Unlike ShowGrid, the setter writes nothing to HUDNoteV2Manager directly. The notes state
    /// changes only if the ShowAnnotations toggle reaches EvaluateToggle, which calls
    /// ShowNotesInternal or HideNotes.
    /// </summary>
    public bool ShowNotes
    {
        get
        {
            return HUDNoteV2Manager.Instance.ShowNotes;
        }
        set
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, value);
        }
    }

    private void ShowNotesInternal()
    {
        HUDNoteV2Manager.Instance.ShowNotes = true;
    }

    private void HideNotes()
    {
        HUDNoteV2Manager.Instance.ShowNotes = false;
    }

    void TakeSnapShot()
    {
        DUISnapShot.Instance.TakeSnapShot();
    }
    /// <summary>
    /// Shows a loading notification, then builds a two-item COLLADA request: a guideline id item
    /// (key "0") and a config item (key "1") whose options are all strings. It creates an exporter
    /// for the session's element and starts the export, with completion reported to the
    /// notification. Destroying the notification cancels the export.
    /// </summary>
    void Export3D()
    {
        NotificationManager notificationManager = NotificationFactory.NotificationController.DisplayNotification(
            new NotificationDataLoading("guideline.3d.notification.generatingCollada"),
            NotificationSkin.Loading, true);

        var colladaExportModel = new ExportColladaModelV4();

        var idGuidelineItem = new ExportModelV4.guidelineIdItem();
        idGuidelineItem.type = "int";
        idGuidelineItem.key = "0";
        idGuidelineItem.val = _sessionInfo.Value.ElementId;

        var configItem = new ExportColladaModelV4.ExportColladaItem();
        configItem.type = "Guideline_Export_Config_3D";
        configItem.key = "1";
        configItem.localeCode.Val = _sessionInfo.Value.UserLanguageString;
        configItem.currencyCode.Val = "EUR";
        configItem.groupById.Val = "true";
        configItem.marketId.Val = "0";
        configItem.showTurnoverValue.Val = "true";
        configItem.showTurnoverPercentage.Val = "true";
        configItem.showName2.Val = "false";
        configItem.pointOfSaleCount.Val = "true";
        // The scene global-states string has `<` and `>` replaced with entities before being
        // embedded. For example, "a<b>" becomes "a&lt;b&gt;".
        configItem.globalStates.Val = GuidelineManager.GetInstance().GetSceneGlobalStatesString().Replace("<", "&lt;").Replace(">", "&gt;");

        colladaExportModel.items.Add(idGuidelineItem);
        colladaExportModel.items.Add(configItem);

        // Create exporter
        IExportHandler exporter = _exportHandlerFactory.Create(_sessionInfo.Value.ElementId, ExportType.COLLADA);

        // Clean-up exporter in case of node destruction.
        notificationManager.OnDestroyEvent += exporter.CancelExport;

        // Create the export
        exporter.CreateExport(colladaExportModel, ((NotificationManagerLoading)notificationManager).OnExportEnd);
    }

    /// <summary>
    /// Builds an Ok-only popup titled with the action's enum name and a fixed English message.
    /// </summary>
    void NotImpletedYetPopup(ActionName action)
    {
        PopupContext pop = new PopupContext();
        pop.title = action.ToString();
        pop.text = "The action '" + action.ToString() + "' is not implemented yet";
        pop.mode = PopupContext.Mode.Ok;
        UIMainController.Instance.DisplayPopup(pop);
    }

    /// <summary>
    /// Yes saves the scene, then runs afterSaveAction from a one-shot saved callback. The action
    /// runs whatever `success` reports. No drops the action and only shows an informational
    /// notification that lasts 3 seconds.
    /// </summary>
    void MandatorySaveActionPopup(Action afterSaveAction)
    {
        PopupContext pop = new PopupContext();
        pop.title = UIMainController.Instance.Localize("popup.save.title");
        pop.text = UIMainController.Instance.Localize("guideline.popup.savemodification.export.message"); 
        pop.mode = PopupContext.Mode.YesNo;
        pop.okCallback = delegate()
        {
            SceneManager sceneManager = SceneManager.GetInstance();

            // Declared as null first so the delegate below can refer to itself and unsubscribe.
            // Without the removal, a later save would rerun afterSaveAction.
            System.Action<bool> afterSaveCallback = null;

            afterSaveCallback = delegate (bool success)
            {
                sceneManager.RemoveOnGuidelineSavedCallback(afterSaveCallback);
                afterSaveAction();
            };
            // The callback is added before Save so a save that completes immediately still reaches
            // it.
            sceneManager.AddOnGuidelineSavedCallback(afterSaveCallback);
            sceneManager.Save();
        };

        pop.cancelCallback = delegate()
        {
            NotificationFactory.NotificationController.DisplayNotification(
                new NotificationDataBasic(
                    NotificationLevel.Info,
                    "guideline.popup.export.cancel",
                    3f),
                NotificationSkin.Basic, true);
        };
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.Save);
    }

    /// <summary>
    /// Only shows the popup; the caller supplies what happens on yes, no and cancelled quit.
    /// </summary>
    void OnQuitSaveActionPopup(Action okCallback, Action cancelCallback, Action cancelQuitCallback)
    {
        PopupContext pop = new PopupContext();
        pop.title = "Warning";
        pop.text = UIMainController.Instance.Localize("guideline.popup.savemodification.message");
        pop.mode = PopupContext.Mode.YesNo;
        pop.okCallback = okCallback;
        pop.cancelCallback = cancelCallback;
        pop.cancelQuitCallback = cancelQuitCallback;
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.Save);
    }

    /// <summary>
    /// True only when the guideline has changes and the user has READ_AND_WRITE access. Read-only
    /// users with unsaved changes export without being asked to save.
    /// </summary>
    bool SceneNeedsSaving()
    {
        return GuidelineManager.GetInstance().HasChanged() && UIMainController.Instance.applicationRights.Value.accessMode == AccessMode.READ_AND_WRITE;
    }
    /// <summary>
    /// The popup context is built before the save check and captured by the deferred delegate, so
    /// the same object is displayed after a successful save prompt.
    /// </summary>
    void PDFExportPopup()
    {
        PopupContext pop = new PopupContext();
        
        pop.mode = PopupContext.Mode.OkCancel;

        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(delegate() { UIMainController.Instance.DisplayPopup(pop, PopupSkin.PDFExport); }); 
        }
        else
        {
            UIMainController.Instance.DisplayPopup(pop, PopupSkin.PDFExport);
        }
    }

    void ExcelExportPopup()
    {
        PopupContext pop = new PopupContext();
        pop.mode = PopupContext.Mode.OkCancel;

        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(delegate () { UIMainController.Instance.DisplayPopup(pop, PopupSkin.ExcelExport); });
        }
        else
        {
            UIMainController.Instance.DisplayPopup(pop, PopupSkin.ExcelExport);
        }
    }
    void PNGExportPopup()
    {
        PopupContext pop = new PopupContext();
        pop.mode = PopupContext.Mode.OkCancel;

        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(delegate() { UIMainController.Instance.DisplayPopup(pop, PopupSkin.PNGExport); });
        }
        else
        {
            UIMainController.Instance.DisplayPopup(pop, PopupSkin.PNGExport);
        }
    }

    /// <summary>
    /// The 3D and PPT exports have no options popup. They either start immediately or start after
    /// the save prompt's yes path.
    /// </summary>
    void Export3DPopup()
    {
        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(delegate() { Export3D(); });
        }
        else
        {
            Export3D();
        }
    }

    void PPTExportPopup()
    {
        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(delegate() { PPTExport(); });
        }
        else
        {
            PPTExport();
        }
        
    }

    /// <summary>
    /// Builds the same guideline id item as Export3D (key "0") plus a PPT config item (key "1").
    /// Unlike Export3D, the model is built before the loading notification is shown. Cancellation
    /// and completion are wired the same way.
    /// </summary>
    void PPTExport()
    {
        var guidelineItem = new ExportModelV4.guidelineIdItem();
        guidelineItem.type = "int";
        guidelineItem.key = "0";
        guidelineItem.val = _sessionInfo.Value.ElementId;

        var pptItem = new PPTExportModelV4.exportPPTItem();
        pptItem.type = "Guideline_Export_Config_PPT3D";
        pptItem.key = "1";
        pptItem.localeCode.Val = _sessionInfo.Value.UserLanguageString;
        pptItem.groupById.Val = "true";
        pptItem.marketId.Val = "0";

        pptItem.showTurnoverValue.Val = "true";
        pptItem.showTurnoverPercentage.Val = "true";
        pptItem.showType.Val = "true";
        pptItem.showPrice.Val = "true";
        pptItem.showFacing.Val = "true";
        pptItem.showStock.Val = "true";
        pptItem.showVolume1.Val = "false";
        pptItem.showVolume2.Val = "false";
        pptItem.showHeaderDate.Val = "false";
        // Values here are strings, and some are enumerated names rather than "true"/"false".
        pptItem.showComment.Val = "COMMENT_PRINT_NO";
        pptItem.groupByBay.Val = "true";
        pptItem.groupByHolder.Val = "true";
        pptItem.groupByCategory.Val = "true";
        pptItem.groupByFurniture.Val = "true";
        pptItem.colorCategoryLevel.Val = "0";
        pptItem.groupByItemType.Val = "false";
        pptItem.layout.page.Val = "PAGE_TWO";
        // Same `<` and `>` escaping as the 3D export.
        pptItem.globalStates.Val = GuidelineManager.GetInstance().GetSceneGlobalStatesString().Replace("<", "&lt;").Replace(">", "&gt;");

        var pptExportModel = new PPTExportModelV4();
        pptExportModel.items.Add(guidelineItem);
        pptExportModel.items.Add(pptItem);

        NotificationManager notificationManager = NotificationFactory.NotificationController.DisplayNotification(
            new NotificationDataLoading("guideline.3d.notification.generatingPPT"),
            NotificationSkin.Loading, true);

        IExportHandler exporter = _exportHandlerFactory.Create(_sessionInfo.Value.ElementId, ExportType.PPT);

        notificationManager.OnDestroyEvent += exporter.CancelExport;

        exporter.CreateExport(pptExportModel, ((NotificationManagerLoading)notificationManager).OnExportEnd);
    }

    /// <summary>
    /// Needs a non-empty selection in ManipulationsManager. With nothing selected it shows a
    /// notification and returns. The save prompt here depends only on HasChanged, not on
    /// SceneNeedsSaving, so access rights are not checked.
    /// </summary>
    void BlueprintExportPopup()
    {
        if (ManipulationsManager.GetInstance().SelectedNodes.Count == 0)
        {
            // Display empty selection notification
            NotificationFactory.NotificationController.DisplayNotification(
                new NotificationDataBasic(
                    NotificationLevel.Info,
                    "guideline.3d.notification.blueprintExport.nothingSelectedMessage",
                    3f),
                NotificationSkin.Basic, true);

            return;
        }

        PopupContext pop = new PopupContext();
        pop.mode = PopupContext.Mode.OkCancel;

        if (GuidelineManager.GetInstance().HasChanged())
        {
            MandatorySaveActionPopup(delegate() { UIMainController.Instance.DisplayPopup(pop, PopupSkin.Blueprint); });
        }
        else
        {
            UIMainController.Instance.DisplayPopup(pop, PopupSkin.Blueprint);
        }
    }

    void HelpPopup()
    {
        // Help, settings, what's-new and warnings are Cancel-mode popups whose content comes from
        // the skin; the text argument is null.
        PopupContext pop = new PopupContext("Help", null, PopupContext.Mode.Cancel, true);
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.Help);
    }

    void SettingsPopup()
    {
        PopupContext pop = new PopupContext("Settings", null, PopupContext.Mode.Cancel, true);
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.Settings);
    }


    void WhatsNewPopup()
    {
        PopupContext pop = new PopupContext("NewFeatures", null, PopupContext.Mode.Cancel, true);
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.NewFeatures);        
    }

    void WarningsPopup()
    {
        PopupContext pop = new PopupContext("Warning", null, PopupContext.Mode.Cancel, true);
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.Warnings);
    }

    /// <summary>
    /// The getter is true only between setting an override and the Starify handler consuming it.
    /// </summary>
    public bool OverrideStarifyToggleState
    {
        get
        {
            return m_overrideStarifyToggleState;
        }
        set
        {
            // The flag is set only when the UI state would actually change. If the states already
            // match, no toggle event is raised to consume it, so a lingering flag would swallow
            // the user's next Starify toggle.
            if (UIMainController.Instance.GetToggleState(ToggleName.Starify) != value)
            {
                m_overrideStarifyToggleState = true;
                UIMainController.Instance.TriggerToggle(ToggleName.Starify, value);
            }
        }
    }

    void ShowImportItemsPanel()
    {
        PopupContext pop = new PopupContext();
        pop.mode = PopupContext.Mode.OkCancel;
        UIMainController.Instance.DisplayPopup(pop, PopupSkin.ImportItems);
    }

    /// <summary>
    /// Clears the selection, creates a "modelablePOS" GameObject parented to the scene root node,
    /// initialises it with id -1 and a model carrying a ModeledPointOfSaleModifier, and then defers
    /// entering modify mode to a coroutine.
    /// </summary>
    void CreateModelablePointOfSale()
    {
        //Deselect all
        CommandManager.GetInstance().SetCommand<SelectCommand>(Node.Nothing);

        ModeledPointOfSaleItem createdModeledPosItem;
        GameObject gameObj = new GameObject("modelablePOS");
        createdModeledPosItem = gameObj.AddComponent<ModeledPointOfSaleItem>();
        // Parenting happens before Init, so the item is already under the scene root while it
        // initialises.
        createdModeledPosItem.transform.parent = SceneManager.GetInstance().GetRootNode().Transform;

        ModeledPointOfSaleItemModel model = new ModeledPointOfSaleItemModel();
        model.AddModifier(new ModeledPointOfSaleModifier());
        createdModeledPosItem.Init(-1, model);
        StartCoroutine(StartModifyModelablePointOfSale(createdModeledPosItem));
    }

    /// <summary>
    /// Waits two end-of-frame points before EnterModifyMode. The `!= null` test uses Unity's
    /// overloaded equality, so an item destroyed during the wait is skipped.
    /// </summary>
    private IEnumerator StartModifyModelablePointOfSale(ModeledPointOfSaleItem createdModeledPosItem)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (createdModeledPosItem != null)
        {
            createdModeledPosItem.EnterModifyMode();
        }
    }

    /// <summary>
    /// Prompts only when the session has not expired, the guideline has changes, and quitting has
    /// not been allowed. In that case the quit is always cancelled here, and the callbacks start a
    /// new one. Yes saves and waits. No sets m_allowQuitting and quits again, so this method lets
    /// the second call through.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (!GuidelineManager.GetInstance().IsSessionExpired && GuidelineManager.GetInstance().HasChanged() && !m_allowQuitting)
        {
            OnQuitSaveActionPopup(
                () =>
                {
                    SceneManager.GetInstance().Save();

                    // Started by name, so the string must match the WaitForSaved method name
                    // exactly. When it calls Application.Quit this method runs again:
                    // m_allowQuitting is still false on this path, so the quit goes through only
                    // if HasChanged now reports false.
                    StartCoroutine("WaitForSaved");
                },
                () =>
                {
                    m_allowQuitting = true;
                    Application.Quit();
                },
                () =>
                {
                    Application.CancelQuit();
                });

            // The quit be cancelled in any case so the save process has to manually trigger the quit
            Application.CancelQuit();
        }

    }

    /// <summary>
    /// The do-while waits 0.5 s before its first IsSaving check, then rechecks every 0.5 s. Quit
    /// therefore happens at least half a second after the save starts, even if saving finished at
    /// once.
    /// </summary>
    private IEnumerator WaitForSaved()
    {
        do
        {
            yield return new WaitForSeconds(0.5f);
        }
        while (SceneManager.GetInstance().IsSaving);

        Application.Quit();
    }

    #endregion
}
