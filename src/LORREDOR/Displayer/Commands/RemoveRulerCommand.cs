/*
 * Deletes a HUD ruler by setting its deleted flag and clears the flag on undo. The ruler is
 * destroyed only when the command leaves the undo history, after which the deletion can no longer
 * be reverted. Do fails if the ruler behind the stored reference no longer exists.
 */
namespace LORREDOR.Displayer.Commands
{
    public class RemoveRulerCommand : Command.ICommand
    {
        public RemoveRulerCommand()
        {
        }

        public RemoveRulerCommand(HUDRuler ruler)
        {
            m_rulerRef = ruler.Reference;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_rulerRef == null || m_rulerRef.Ruler == null)
            {
                return false;
            }

            m_rulerRef.Ruler.IsDeleted = true;

            return true;
        }

        public void Undo()
        {
            if (m_rulerRef != null && m_rulerRef.Ruler != null)
            {
                m_rulerRef.Ruler.IsDeleted = false;
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            // Runs once the deletion is final; after this, Undo can no longer bring the ruler
            // back.
            m_rulerRef.Ruler.Destroy();
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        public static string m_name = "RemoveRuler";

        private HUDRulerReference m_rulerRef;
    }
}
