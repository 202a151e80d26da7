using UnityEngine;
using LORREDOR.Command;
using LORREDOR.Displayer;

namespace LORREDOR.Displayer.Commands
{
    public class AddNoteV2Command : ICommand
    {
        private static string m_name = "AddNoteV2";

        private NodeReference m_parentNodeRef;
        private Vector3 m_position;
        private HUDNoteV2Reference m_createdNodeRef;

        public AddNoteV2Command(){}

        public AddNoteV2Command(Node parentNode, Vector3 position)
        {
            // A null parent is stored as a null reference, and the note is then created without a
            // parent.
            m_parentNodeRef = parentNode != null ? parentNode.Reference : null;
            m_position = position;
            m_createdNodeRef = null;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // the note doesn't exist
            if (m_createdNodeRef == null)
            {
                // create it
                m_createdNodeRef = HUDNoteV2Manager.Instance.CreateNote(m_parentNodeRef != null ? m_parentNodeRef.Node : null, m_position, true).Reference;
            }
            // the note already exists
            else
            {
                // set it visible
                m_createdNodeRef.Note.IsDeleted = false;
            }

            return true;
        }

        public void Undo()
        {
            // item created note we're hiding it
            if (m_createdNodeRef != null && m_createdNodeRef.Note != null)
            {
                // Undo hides the note instead of destroying it, so a redo can show it again.
                m_createdNodeRef.Note.IsDeleted = true;
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            // nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            // item creation is discarded from the redo history so we're destroying the note to avoid useless resources
            if (m_createdNodeRef != null && m_createdNodeRef.Note != null)
            {
                // Discarding from the undo history keeps the note, because it is still live in the
                // scene.
                HUDNoteV2Manager.Instance.DestroyNote(m_createdNodeRef.Note);
            }
        }
    }
}
