using System.Collections.Generic;

namespace LORREDOR.Command
{
    /// <summary>
    /// A group of commands done, undone and redone as one.
    /// </summary>
    public class MacroCommand : ISynchronizedCommand
    {
        private static string m_name = "Macro";

        private List<ICommand> m_commands = new List<ICommand>();

        public MacroCommand()
        {
        }

        public string GetName()
        {
            return m_name;
        }

        public void AddCommand(ICommand command)
        {
            // Null commands are ignored, so the list never holds null.
            if (command != null)
            {
                m_commands.Add(command);
            }
        }

        /// <summary>
        /// Returns the live list, but Do replaces it, so a list obtained before Do can be stale
        /// afterwards.
        /// </summary>
        public List<ICommand> GetCommands()
        {
            return m_commands;
        }

        /// <summary>
        /// Does the commands in order. The commands that fail are left out of the macro.
        /// Returns false if no command was done.
        /// </summary>
        public bool Do()
        {
            // Failed commands are left out for good. Undo and later Do calls (redo) only touch the
            // ones that succeeded, so a macro can shrink each time it is redone.
            List<ICommand> doneCommands = new List<ICommand>();
            for (int i = 0; i < m_commands.Count; i++)
            {
                if (m_commands[i].Do())
                {
                    doneCommands.Add(m_commands[i]);
                }
            }
            m_commands = doneCommands;
            // A macro with nothing done returns false, so Invoker does not record it.
            return m_commands.Count > 0;
        }

        /// <summary>
        /// Undoes the commands in reverse order.
        /// </summary>
        public void Undo()
        {
            // Reverse order, so each command is undone over the state it left.
            for (int i = m_commands.Count - 1; i >= 0; i--)
            {
                m_commands[i].Undo();
            }
        }

        /// <summary>
        /// True when every synchronized command of the macro is done.
        /// </summary>
        public bool IsDone()
        {
            // Commands that are not synchronized count as done, and an empty macro is done.
            for (int i = 0; i < m_commands.Count; i++)
            {
                ISynchronizedCommand synchronizedCommand = m_commands[i] as ISynchronizedCommand;
                if (synchronizedCommand != null && !synchronizedCommand.IsDone())
                {
                    return false;
                }
            }
            return true;
        }

        public void OnDiscardFromUndoHistory()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].OnDiscardFromUndoHistory();
            }
        }

        public void OnDiscardFromRedoHistory()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].OnDiscardFromRedoHistory();
            }
        }
    }
}
