namespace LORREDOR.Command
{
    /// <summary>
    /// Redoes the last undone command of the command manager ("Redo()" in the command console).
    /// </summary>
    public class RedoCommand : ICommand
    {
        private static string m_name = "Redo";

        public RedoCommand()
        {
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            CommandManager commandManager = CommandManager.GetInstance();
            // Without a command manager nothing is redone and this command fails.
            if (commandManager == null)
            {
                return false;
            }
            // Returns true even when the manager had nothing to redo.
            commandManager.Redo();
            return true;
        }

        /// <summary>
        /// Nothing to revert: the command changes no state of its own.
        /// </summary>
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
