/*
 * Writes the non-deleted HUD notes into a notes element. Given a node list, it keeps only notes
 * whose parent node is in it; with no list or an empty one, every note is a candidate. In
 * guideline-save mode, the document also carries note visibility and the highest note id, and the
 * note models go to the DataSerializer. Nothing is written when no note survives, and only a
 * serialization failure returns false.
 */
using LORREDOR.Displayer.Scene.Document;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class NotesWriter : ISceneWriterComponent
    {
        SceneWriter.Mode m_mode;
        List<Node> m_nodesToWrite;

        public NotesWriter(SceneWriter.Mode mode, List<Node> nodesToWrite)
        {
            m_mode = mode;
            m_nodesToWrite = nodesToWrite;
        }

        public bool Write(XmlWriter writer, DataSerializer dataSerializer)
        {
            List<HUDNoteV2> notes = HUDNoteV2Manager.Instance.GetAllNotes();

            // An empty node list behaves like null, so it selects all notes rather than none.
            if (m_nodesToWrite != null && m_nodesToWrite.Count > 0)
            {
                List<HUDNoteV2> validNotes = new List<HUDNoteV2>();
                for (int i = 0; i < notes.Count; ++i)
                {
                    HUDNoteV2 note = notes[i];
                    if (!note.IsDeleted && m_nodesToWrite.Contains(note.Model.ParentNode))
                    {
                        validNotes.Add(note);
                    }
                }
                notes = validNotes;
            }

            if (notes == null || notes.Count == 0)
                return true;

            DocumentNotes noteDocument = new DocumentNotes();
            for (int i = 0; i < notes.Count; i++)
            {
                var note = notes[i];
                // Deleted notes are filtered again here because the unfiltered path keeps them.
                if (!note.IsDeleted)
                {
                    noteDocument.list.Add(note.Model);
                }
            }

            if (noteDocument.list.Count > 0)
            {
                if (m_mode == SceneWriter.Mode.SaveGuideline)
                {
                    noteDocument.showNotes = HUDNoteV2Manager.Instance.ShowNotes;
                    noteDocument.MaxInternalId = HUDNoteV2Manager.Instance.MaxNoteInternalId;
                    if (dataSerializer != null)
                        dataSerializer.Notes = noteDocument.list;
                }

                try
                {
                    var serializer = new XmlSerializer(typeof(DocumentNotes));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    serializer.Serialize(writer, noteDocument, ns);
                }
                catch (System.Exception e)
                {
                    Logger.LogError("Error in NotesWriter :\n" + e);
                    return false;
                }
            }
            return true;
        }
    }
}
