/*
 * Deletes a HUD note by flagging it as deleted and clears the flag on undo, so the note object
 * stays alive while the command can still be undone. Only when the command drops out of the undo
 * history does it ask the note manager to destroy the note. The note is reached through its
 * reference, and Do, Undo and discard each check that the note still exists.
 */
namespace LORREDOR.Displayer.Commands
{
    public class RemoveNoteV2Command : Command.ICommand
    {
        public RemoveNoteV2Command()
        {
        }

        public RemoveNoteV2Command(HUDNoteV2 note)
        {
            m_noteRef = note.Reference;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_noteRef == null || m_noteRef.Note == null)
            {
                return false;
            }

            m_noteRef.Note.IsDeleted = true;

            return true;
        }

        public void Undo()
        {
            if (m_noteRef != null && m_noteRef.Note != null)
            {
                m_noteRef.Note.IsDeleted = false;
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            if (m_noteRef != null && m_noteRef.Note != null)
            {
                HUDNoteV2Manager.Instance.DestroyNote(m_noteRef.Note);
            }
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "RemoveNoteV2";

        private HUDNoteV2Reference m_noteRef;
    }
}
