/*
 * Keeps the inspector panel in step with the validator's multi-variant selection. Each change
 * clears the previously shown inspectable, then, if any nodes are selected, wraps them in a
 * MultiVariantItemsInspectable and synchronizes it. The nested class exposes a NextVariant flag
 * whose setter issues a SetNextVariantCommand for its node list when given true.
 */
using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Interface;
using LORREDOR.UI.Interface;

public class NextVariantInspectorPanelDisplayer
{
    private readonly ILibraryController _libraryController;
    private readonly CommandManager _commandManager;
    
    private InspectableObject _inspectableObject;
    public class MultiVariantItemsInspectable
    {
        private readonly List<Node> _multiVariantItems;
        private readonly CommandManager _commandManager;
        
        private bool _confirm;
        public bool NextVariant
        {
            get => _confirm;
            // Setting true acts like a button press: the command fires once and the flag is reset,
            // so the getter always reads false afterwards.
            set {
                _confirm = value;
                if (_confirm)
                {
                    _commandManager.SetCommand<SetNextVariantCommand>(_multiVariantItems);
                }
                _confirm = false;
            }
        }

        public MultiVariantItemsInspectable(List<Node> multiVariantItems, CommandManager commandManager)
        {
            _multiVariantItems = multiVariantItems;
            _commandManager = commandManager;
        }
    }

    public NextVariantInspectorPanelDisplayer(IMultiVariantItemSelectionValidator nextvariantselectionvalidator,
        ILibraryController libraryController, CommandManager commandManager)
    {
        _libraryController = libraryController;
        _commandManager = commandManager;

        nextvariantselectionvalidator.SelectionValidityChanged += OnSelectionValidityChanged;
    }

    private void OnSelectionValidityChanged(List<Node> selectedMultiRepresentationItems)
    {
        // The stored reference is dropped only when ClearInspector reports success. Otherwise it
        // is kept until a new selection replaces it.
        if (_inspectableObject != null && _libraryController.ClearInspector(_inspectableObject))
        {
            _inspectableObject = null;
        }

        // A null or empty selection leaves the inspector without any new object.
        if (selectedMultiRepresentationItems == null || selectedMultiRepresentationItems.Count == 0)
        {
            return;
        }

        _inspectableObject = new InspectableObject(new MultiVariantItemsInspectable(selectedMultiRepresentationItems, _commandManager));
        _libraryController.SynchronizeInspector(_inspectableObject);
    }
}
