using System;
using System.Xml.Serialization;
using UnityEngine;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads the notes of a scene document (written by NotesWriter) and creates them.
    /// Note positions are stored in world space; they are moved by the reset position offset of the document.
    /// </summary>
    public class NotesReader : ISceneReaderComponent
    {
        private Vector3 m_resetPositionOffset;

        public NotesReader(Vector3 resetPositionOffset)
        {
            m_resetPositionOffset = resetPositionOffset;
        }

        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentNotes));
                DocumentNotes readNotes = serializer.Deserialize(sceneDocument.Reader) as DocumentNotes;

                HUDNoteV2Manager noteManager = HUDNoteV2Manager.Instance;
                // Without a note manager the notes are skipped, and the read still reports
                // success.
                if (readNotes == null || noteManager == null)
                {
                    return true;
                }

                // Show flag and max id are only written when saving a guideline
                if (!string.IsNullOrEmpty(readNotes.maxInternalId))
                {
                    noteManager.MaxNoteInternalId = readNotes.MaxInternalId;
                }

                if (readNotes.list != null)
                {
                    for (int i = 0; i < readNotes.list.Count; i++)
                    {
                        // Stored world positions are moved by the offset. For example, (1,0,2)
                        // with offset (0,0,-2) gives (1,0,0).
                        noteManager.CreateNote(readNotes.list[i], m_resetPositionOffset);
                    }
                }

                // The show flag is applied after the notes are created, and only when max id is
                // present. Otherwise the current flag stays.
                if (!string.IsNullOrEmpty(readNotes.maxInternalId))
                {
                    noteManager.ShowNotes = readNotes.showNotes;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in NotesReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
