using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using LORREDOR.UI.Interface;
using UnityEngine;

/// <summary>
/// Selects the scene items of given catalog external ids (one undoable selection) and focuses the camera on them.
/// Items inside a group or a composite cannot be selected on their own: they are left out and reported.
/// </summary>
public class NodesSelector
{
    private readonly IMouseCursor _mouseCursor;
    private readonly InputController _inputController;
    private readonly CameraController _cameraController;
    private readonly CommandManager _commandManager;
    private readonly INotificationController _notificationController;

    public NodesSelector(IMouseCursor mouseCursor, InputController inputController, CameraController cameraController,
        CommandManager commandManager, INotificationController notificationController)
    {
        _mouseCursor = mouseCursor;
        _inputController = inputController;
        _cameraController = cameraController;
        _commandManager = commandManager;
        _notificationController = notificationController;
    }

    /// <summary>
    /// Selects the items whose external id is in the list.
    /// </summary>
    /// <param name="externalIds">Catalog external ids</param>
    /// <param name="hasGroupOrCompositeParent">True if some matching items are part of a group or a composite (not selected)</param>
    public void SelectNodesByExternalIds(List<string> externalIds, out bool hasGroupOrCompositeParent)
    {
        hasGroupOrCompositeParent = false;
        List<Node> nodesToSelect = new List<Node>();

        SceneManager sceneManager = SceneManager.GetInstance();
        // A null or empty id list does nothing, and hasGroupOrCompositeParent stays false.
        if (sceneManager == null || externalIds == null || externalIds.Count == 0)
        {
            return;
        }

        foreach (Node node in sceneManager.GetAllNodes())
        {
            Item item = node as Item;
            if (item == null || item.IsDeleted || item.Model == null)
            {
                continue;
            }
            // Contains is a linear scan, so the cost grows with the number of nodes times the
            // number of ids.
            if (!externalIds.Contains(item.Model.GetExternalId()))
            {
                continue;
            }
            // Matching group or composite members are only reported through the out flag and are
            // never selected.
            if (item.IsInGroup || item.Model.IsCompositePart)
            {
                hasGroupOrCompositeParent = true;
                continue;
            }
            nodesToSelect.Add(item);
        }

        // When nothing is selectable, the input mode, cursor and camera are left untouched, even
        // if the out flag is true.
        if (nodesToSelect.Count == 0 || _commandManager == null)
        {
            return;
        }

        if (_inputController != null)
        {
            _inputController.SetActiveInputMode("default");
        }
        if (_mouseCursor != null)
        {
            _mouseCursor.SetCursor(string.Empty);
        }

        // The first item replaces the current selection and the rest are added to it. It all
        // happens inside one macro so that a single undo reverts the whole selection.
        _commandManager.BeginMacroCommand();
        _commandManager.SetCommand<SelectCommand>(nodesToSelect[0]);
        for (int i = 1; i < nodesToSelect.Count; i++)
        {
            _commandManager.SetCommand<AddToSelectionCommand>(nodesToSelect[i]);
        }
        _commandManager.EndMacroCommand();

        if (_cameraController != null)
        {
            // The camera framing uses only the nodes that were actually selected.
            _cameraController.FocusOnScene(CameraController.ViewOrientation.Current, true, CameraController.FocusFitScheme.AutoFitInsideUI, nodesToSelect);
        }
    }
}
