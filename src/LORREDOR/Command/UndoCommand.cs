/*
 * Asks the shared command manager to undo its last command when done; its own Undo and discard
 * callbacks do nothing.
 */
namespace LORREDOR.Command
{
    /// <summary>
    /// Undoes the last command of the command manager ("Undo()" in the command console).
    /// </summary>
    public class UndoCommand : ICommand
    {
        private static string m_name = "Undo";

        public UndoCommand()
        {
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Do fails only when no manager instance exists; otherwise it returns true whatever
            // the manager's Undo did.
            CommandManager commandManager = CommandManager.GetInstance();
            if (commandManager == null)
            {
                return false;
            }
            commandManager.Undo();
            return true;
        }

        public void Undo()
        {
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }
    }
}
