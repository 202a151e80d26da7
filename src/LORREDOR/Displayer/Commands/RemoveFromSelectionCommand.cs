/*
 * Removes one node from the manipulation manager's selection and adds it back on undo, together
 * with the pick information. On its first Do it records the manager's current and last pick info.
 * Each later redo pushes the recorded current pick info back into the manager before removing the
 * node, so every redo starts from the same pick state. Undo re-adds the node and restores the last
 * pick info recorded on that first run.
 */
namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// define a select action
    /// </summary>
    public class RemoveFromSelectionCommand : Command.ICommand
    {
        public RemoveFromSelectionCommand()
        {
        }

        public RemoveFromSelectionCommand(Node node)
        {
            // The pick info objects are created here and filled through Set in Do.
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
            if (m_nodeRef == null || m_nodeRef.Node == null)
            {
                return false;
            }

            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

            // The flag separates the first run, which records state, from redo runs, which replay
            // it.
            if (!m_lastPickInfoSaved)
            {
                m_pickInfo.Set(manipulationsManager.GetPickInfo());
                m_lastPickInfo.Set(manipulationsManager.GetLastPickInfo());
                m_lastPickInfoSaved = true;
            }
            else
            {
                manipulationsManager.SetPickInfo(m_pickInfo);
            }

            manipulationsManager.RemoveFromSelection(m_nodeRef.Node);

            return true;
        }

        public void Undo()
        {
            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            // Undo does not check the reference; it relies on Do having succeeded, which needed a
            // live node.
            manipulationsManager.AddToSelection(m_nodeRef.Node);
            manipulationsManager.SetPickInfo(m_lastPickInfo);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "RemoveFromSelection";

        private NodeReference m_nodeRef;
        private PickInfo m_lastPickInfo;
        private PickInfo m_pickInfo;
        private bool m_lastPickInfoSaved;
    }
}
