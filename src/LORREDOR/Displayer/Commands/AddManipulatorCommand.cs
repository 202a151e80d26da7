/*
 * Undoable command that attaches a manipulator to one modifier of a modifiable item's model and
 * detaches it on undo. The item is held through its node reference and resolved again on each Do
 * and Undo call. The modifier is chosen by its position in the model's Modifiers list. When the
 * command drops out of the redo history, the manipulator is unregistered, because no later redo
 * can add it back.
 */
using LORREDOR.Command;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands
{
    public class AddManipulatorCommand : ICommand
    {
        private static string m_name = "AddManipulator";

        private NodeReference m_modifiableItemRef;
        private int m_modifierIndex;
        private Manipulator m_manipulator;

        public AddManipulatorCommand(){}

        public AddManipulatorCommand(ModifiableItem modifiableItem, int modifierIndex,
                                     Manipulator manipulator)
        {
            // The command stores the item's reference rather than the item, and Do and Undo
            // resolve it through Node when they are called.
            m_modifiableItemRef = modifiableItem.Reference;
            m_modifierIndex = modifierIndex;
            m_manipulator = manipulator;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_modifiableItemRef == null)
            {
                Logger.LogError("Modifiable item is undefined\n");
                return false;
            }

            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return false;
            }

            ModifiableItem modifiableItem = m_modifiableItemRef.Node as ModifiableItem;
            ModifiableItemModel model = modifiableItem.Model as ModifiableItemModel;
            if (model != null)
            {
                // Valid indexes run from 0 to Count - 1. For example, with two modifiers, index 2
                // logs an error and Do returns false without changing anything.
                if (model.Modifiers != null && m_modifierIndex < model.Modifiers.Count && m_modifierIndex >= 0)
                {
                    model.Modifiers[m_modifierIndex].AddManipulator(m_manipulator);
                }
                else
                {
                    Logger.LogError("Modifier index is out of range\n");
                    return false;
                }
            }
            else
            {
                Logger.LogError("Modifiable item model is undefined\n");
                return false;
            }

            return true;
        }

        public void Undo()
        {
            ModifiableItem modifiableItem = m_modifiableItemRef.Node as ModifiableItem;
            ModifiableItemModel model = modifiableItem.Model as ModifiableItemModel;
            // Undo does no checks of its own, so it relies on Do having succeeded with the same
            // reference, model and index.
            model.Modifiers[m_modifierIndex].RemoveManipulator(m_manipulator);
        }

        public void OnDiscardFromUndoHistory()
        {
            // nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            // A command leaves the redo history only after it has been undone and will not be
            // redone, so the detached manipulator is released here. The null-conditional call
            // skips commands built with the empty constructor.
            m_manipulator?.Unregister();
        }
    }
}
