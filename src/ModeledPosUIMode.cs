/*
 * UI mode for editing the modeled point-of-sale item that the manipulation manager is currently
 * modifying. Awake caches the manipulation manager and the camera controller, and creates an input
 * listener for the "modifyItem" and "cameraNav" input modes. Enable registers edit-mode, action
 * and toggle listeners on UIMainController, picks up the current item, and syncs the Snap toggle
 * with ModeledPointOfSaleModifier's static snap flag. Update turns key presses and named input
 * events into deletion or edit-mode changes. The handlers log an error instead of acting when no
 * item is set.
 */
using LORREDOR.Displayer;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using UnityEngine;

public class ModeledPosUIMode : UIMode
{
    ModeledPointOfSaleItem _modeledPosItem;
    InputEventListener _inputEventListener;

    ManipulationsManager _manipulationManager;
    GuidelineCameraController _cameraController;

    protected override void Awake()
    {
        base.Awake();

        // The null checks keep references that were already set, so only missing ones are fetched.
        if (_manipulationManager == null) _manipulationManager = ManipulationsManager.GetInstance();
        // The main camera controller must be a GuidelineCameraController, otherwise this cast
        // throws InvalidCastException.
        if (_cameraController == null) _cameraController = (GuidelineCameraController) CameraController.Main;
        _inputEventListener = new InputEventListener(InputController.Main, "modifyItem");
        // Listening to "cameraNav" as well lets the camera-mode events below reach this mode.
        _inputEventListener.AddInputModeToListen("cameraNav");
    }

    protected override void Update()
    {
        if (_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.Delete))
        {
            DeleteSelection();
        }

        if (_inputEventListener.GetInputEvent("selectManipMode"))
        {
            // Selecting SelectTool reaches SetSelectManipMode through the edit-mode listener that
            // Enable registers.
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
        }

        if (_inputEventListener.GetInputEvent("panCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
            // Each camera mode pairs the edit-mode change with its own cursor.
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }

        if (_inputEventListener.GetInputEvent("orbitCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }

        if (_inputEventListener.GetInputEvent("walkCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
            UIMainController.Instance.Cursor.SetCursor("cameraWalk");
        }

        if (_inputEventListener.GetInputEvent("zoomCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
            UIMainController.Instance.Cursor.SetCursor("cameraZoom");
        }
    }

    public override void Enable()
    {
        // The listener is registered before SelectTool is forced, so forcing the value can reach
        // SetSelectManipMode.
        UIMainController.Instance.SetEditModeListener(EditMode.SelectTool, SetSelectManipMode);
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
        _modeledPosItem = _manipulationManager.CurrentModifiedItem as ModeledPointOfSaleItem;
        if (_modeledPosItem == null) 
            Logger.LogError("Unable to find selected ModelablePointOfSaleItem\n");
        
        UIMainController.Instance.SetEditModeListener(EditMode.DrawOutline, DrawOutline);
        UIMainController.Instance.SetActionListener(ActionName.AddOutlineTemplate0, AddOutlineTemplate0);
        UIMainController.Instance.SetActionListener(ActionName.Delete, DeleteSelection);

        // The two handlers split the Snap toggle into EnableSnap when it is on and DisableSnap
        // when it is off. Other toggles are ignored.
        UIMainController.Instance.OnToggleChanged += (tName, state) => { if (state && tName == ToggleName.Snap) { EnableSnap(); } };
        UIMainController.Instance.OnToggleChanged += (tName, state) => { if (!state && tName == ToggleName.Snap) { DisableSnap(); } };
        // Triggering the toggle with the current static flag makes the UI toggle and the flag
        // agree when the mode opens.
        UIMainController.Instance.TriggerToggle(ToggleName.Snap, ModeledPointOfSaleModifier.IsSnapEnabled);
        
        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
        // With the item cleared, later handler calls log errors instead of acting on the previous
        // item.
        _modeledPosItem = null;
    }

    private void AddOutlineTemplate0()
    {
        _modeledPosItem.AddPosTemplate();
    }

    private void DrawOutline()
    {
        if (_modeledPosItem != null)
        {
            _cameraController.DisableAllCameraModes();
            _modeledPosItem.DrawOutline();
        }
        else
        {
            Logger.LogError("Unable to draw outline as modeled POS item is undefined\n");
        }
    }

    private void DeleteSelection()
    {
        if (_modeledPosItem != null)
        {
            _modeledPosItem.DeleteSelection();
        }
        else
        {
            Logger.LogError("Unable to delete selection as modeled POS item is undefined\n");
        }
    }

    private void EnableSnap()
    {
        ModeledPointOfSaleModifier.IsSnapEnabled = true;
    }

    private void DisableSnap()
    {
        ModeledPointOfSaleModifier.IsSnapEnabled = false;
    }

    /// <summary>
    /// Camera modes are turned off so that clicks select instead of navigating.
    /// </summary>
    protected void SetSelectManipMode()
    {
        _cameraController.DisableAllCameraModes();
        UIMainController.Instance.Cursor.SetCursor("select");
        if (_modeledPosItem != null)
            _modeledPosItem.OnSetSelectTool();
    }
    
    /// <summary>
    /// ModifyItem keeps this mode and falls back to the select tool. Any other mode is handed to
    /// the manipulation manager.
    /// </summary>
    public override void SetManipMode(ManipMode manipMode)
    {
        if (manipMode == ManipMode.ModifyItem)
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
            UIMainController.Instance.Cursor.SetCursor("select");
        }
        else
        {
            UIMainController.Instance.Cursor.SetCursor("select");
            _manipulationManager.ManipMode = manipMode;
        }
    }
}
