/*
 * Detaches a manipulator from one modifier of a modifiable item's model and reattaches it on undo.
 * Do checks the item, the manipulator, the model type and the modifier index before calling
 * RemoveManipulator on the modifier at that index. Undo calls AddManipulator on the same modifier
 * without repeating those checks. When the command drops out of the undo history, the removal can
 * no longer be reverted, and the manipulator is unregistered at that point.
 */
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveManipulatorCommand : Command.ICommand
    {
        public RemoveManipulatorCommand()
        {
        }

        /// <summary>
        /// The modifier is identified by its index, so the item's modifier list must keep the same
        /// order between Do and Undo.
        /// </summary>
        public RemoveManipulatorCommand(ModifiableItem modifiableItem, int modifierIndex, Manipulator manipulator)
        {
            m_modifiableItem = modifiableItem;
            m_modifierIndex = modifierIndex;
            m_manipulator = manipulator;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_modifiableItem == null)
            {
                Logger.LogError("Modifiable item is undefined\n");
                return false;
            }

            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return false;
            }

            if (m_modifiableItem.Model is ModifiableItemModel)
            {
                ModifiableItemModel modifiableItemModel = (ModifiableItemModel)m_modifiableItem.Model;
                // The index must lie in [0, Count). With three modifiers, index 3 or -1 logs an
                // error and fails.
                if (modifiableItemModel.Modifiers != null && m_modifierIndex < modifiableItemModel.Modifiers.Count &&
                    m_modifierIndex >= 0)
                {
                    modifiableItemModel.Modifiers[m_modifierIndex].RemoveManipulator(m_manipulator);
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
            // The direct cast holds because Do succeeds only when the model is a
            // ModifiableItemModel.
            ModifiableItemModel modifiableItemModel = (ModifiableItemModel)m_modifiableItem.Model;
            modifiableItemModel.Modifiers[m_modifierIndex].AddManipulator(m_manipulator);
        }

        /// <summary>
        /// Unregister happens only when the command is discarded from the undo history. When it is
        /// discarded from the redo history, the manipulator was last reattached by Undo and is left
        /// alone.
        /// </summary>
        public void OnDiscardFromUndoHistory()
        {
            m_manipulator.Unregister();
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "RemoveManipulator";

        private ModifiableItem m_modifiableItem;
        private int m_modifierIndex;
        private Manipulator m_manipulator;
    }
}
