using System.Collections.Generic;

namespace LORREDOR.Command
{
    /// <summary>
    /// Executes commands and keeps their undo / redo history.
    /// The undo history can be pushed (a new empty history is started, e.g. while a tool gathers commands)
    /// and popped (the previous history is restored).
    /// </summary>
    public class Invoker
    {
        /// <summary>
        /// Kept so that histories started by PushUndoStack get the same capacity.
        /// </summary>
        private readonly int m_historySize;
        private LimitedStack<ICommand> m_undoStack;
        private LimitedStack<ICommand> m_redoStack;
        private readonly Stack<LimitedStack<ICommand>> m_pushedUndoStacks = new Stack<LimitedStack<ICommand>>();

        public Invoker(int historySize)
        {
            m_historySize = historySize;
            m_undoStack = new LimitedStack<ICommand>(historySize);
            m_redoStack = new LimitedStack<ICommand>(historySize);
        }

        /// <summary>
        /// Performs the command. If done, the command is added to the undo history and the redo history is discarded.
        /// </summary>
        public bool SetCommand(ICommand command)
        {
            // A null command, or one whose Do fails, never enters either history.
            if (command == null || !command.Do())
            {
                return false;
            }
            PushUndo(command);
            // A new command invalidates the undone branch. Each dropped command is told it left
            // the redo history.
            ClearRedoStack();
            return true;
        }

        /// <summary>
        /// Undoes the last done command and moves it to the redo history.
        /// </summary>
        public bool Undo()
        {
            if (m_undoStack.Count == 0)
            {
                return false;
            }
            ICommand command = m_undoStack.Pop();
            command.Undo();
            // The dropped oldest command is notified here, because LimitedStack.Push would drop it
            // silently.
            if (m_redoStack.IsFull)
            {
                m_redoStack.PopBottom().OnDiscardFromRedoHistory();
            }
            m_redoStack.Push(command);
            return true;
        }

        /// <summary>
        /// Performs again the last undone command and moves it back to the undo history.
        /// </summary>
        public bool Redo()
        {
            if (m_redoStack.Count == 0)
            {
                return false;
            }
            ICommand command = m_redoStack.Pop();
            // A command that fails to redo goes to neither history, so it is treated as discarded
            // from the redo history.
            if (!command.Do())
            {
                command.OnDiscardFromRedoHistory();
                return false;
            }
            PushUndo(command);
            return true;
        }

        /// <summary>
        /// Returns the live stack, not a copy. Items removed through it get no discard
        /// notification.
        /// </summary>
        public LimitedStack<ICommand> GetUndoStack()
        {
            return m_undoStack;
        }

        public LimitedStack<ICommand> GetRedoStack()
        {
            return m_redoStack;
        }

        /// <summary>
        /// Saves the current undo history and starts a new empty one.
        /// </summary>
        public void PushUndoStack()
        {
            // Only the undo history is saved. The redo history is shared across pushes and pops.
            m_pushedUndoStacks.Push(m_undoStack);
            m_undoStack = new LimitedStack<ICommand>(m_historySize);
        }

        /// <summary>
        /// Restores the undo history saved by the last PushUndoStack. The commands of the current one are discarded.
        /// </summary>
        public void PopUndoStack()
        {
            // Popping with nothing pushed keeps the current history.
            if (m_pushedUndoStacks.Count == 0)
            {
                return;
            }
            // Commands of the dropped history are notified newest first. They are not undone.
            while (m_undoStack.Count > 0)
            {
                m_undoStack.Pop().OnDiscardFromUndoHistory();
            }
            m_undoStack = m_pushedUndoStacks.Pop();
        }

        private void PushUndo(ICommand command)
        {
            // Notify before dropping, as in Undo.
            if (m_undoStack.IsFull)
            {
                m_undoStack.PopBottom().OnDiscardFromUndoHistory();
            }
            m_undoStack.Push(command);
        }

        private void ClearRedoStack()
        {
            while (m_redoStack.Count > 0)
            {
                m_redoStack.Pop().OnDiscardFromRedoHistory();
            }
        }
    }
}
