namespace LORREDOR.Command 
{
    /// <summary>
    /// Defines a command with do, undo behaviour
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// Performs the command.
        /// </summary>
        /// <returns></returns>
        bool Do();

        /// <summary>
        /// Inverses the command done.
        /// </summary>
        void Undo();

        /// <summary>
        /// Called when the command is discard from undo history.
        /// </summary>
        void OnDiscardFromUndoHistory();

        /// <summary>
        /// Called when the command is discard from redo history.
        /// </summary>
        void OnDiscardFromRedoHistory();
    }
}
