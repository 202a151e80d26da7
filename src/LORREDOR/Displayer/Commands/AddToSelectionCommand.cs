/*
 * Undoable command that adds one node to the manipulations manager's selection and keeps the pick
 * state around it. The first Do records the current and the last pick info. A redo puts the
 * recorded current pick back before re-adding the node. Undo removes the node and restores the
 * last pick info.
 */
using LORREDOR.Command;
namespace LORREDOR.Displayer.Commands
{
    public class AddToSelectionCommand : ICommand
    {
        private const string m_name = "AddToSelection";

        private NodeReference m_nodeRef;
        private PickInfo m_lastPickInfo;
        private PickInfo m_pickInfo;
        /// <summary>
        /// Guards the snapshot, so a redo does not overwrite the pick info taken on the first run.
        /// </summary>
        private bool m_lastPickInfoSaved;

        public AddToSelectionCommand() { }
        public AddToSelectionCommand(Node node)
        {
            m_nodeRef = node != null ? node.Reference : null;

            m_lastPickInfo = new PickInfo();
            m_pickInfo = new PickInfo();
            m_lastPickInfoSaved = false;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Fails when no node was given or it is gone, and nothing is recorded.
            if (m_nodeRef == null || m_nodeRef.Node == null)
            {
                return false;
            }

            ManipulationsManager manip = ManipulationsManager.GetInstance();

            if (!m_lastPickInfoSaved)
            {
                m_pickInfo.Set(manip.GetPickInfo());
                m_lastPickInfo.Set(manip.GetLastPickInfo());
                m_lastPickInfoSaved = true;
            }
            else
            {
                manip.SetPickInfo(m_pickInfo);
            }
            manip.AddToSelection(m_nodeRef.Node);
            return true;
        }

        public void Undo()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();

            manip.RemoveFromSelection(m_nodeRef.Node);

            // Undo restores the pick info that was recorded as the last one before this command
            // ran.
            manip.SetPickInfo(m_lastPickInfo);
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
