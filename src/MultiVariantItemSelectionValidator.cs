using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Interface;

/// <summary>
/// Watches the selection of the manipulations manager: the selection is valid when every selected node
/// is an item with several variants. Created by the manipulations manager.
/// </summary>
public class MultiVariantItemSelectionValidator : IMultiVariantItemSelectionValidator
{
    /// <summary>
    /// The last constructed validator wins. GetInstance returns null until one has been
    /// constructed.
    /// </summary>
    private static MultiVariantItemSelectionValidator _instance;

    public static MultiVariantItemSelectionValidator GetInstance()
    {
        return _instance;
    }

    public event Action<List<Node>> SelectionValidityChanged;

    public MultiVariantItemSelectionValidator(ManipulationsManager manipulationsManager)
    {
        _instance = this;
        manipulationsManager.AddOnSelectionChangedCallback(OnSelectionChanged);
    }

    private void OnSelectionChanged(List<Node> selectedNodes)
    {
        List<Node> multiVariantItems = new List<Node>();
        if (selectedNodes != null)
        {
            foreach (Node node in selectedNodes)
            {
                // One null node, or one node without multiple variants, makes the whole selection
                // invalid: the list is emptied and the loop stops.
                if (node == null || node.VisualRepresentation == null || !node.VisualRepresentation.HasMultipleVariants)
                {
                    multiVariantItems.Clear();
                    break;
                }
                multiVariantItems.Add(node);
            }
        }

        // Subscribers always get a list, never null. An empty list means the selection is invalid,
        // including for a null or empty selection.
        if (SelectionValidityChanged != null)
        {
            SelectionValidityChanged(multiVariantItems);
        }
    }
}
