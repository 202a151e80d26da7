/*
 * XML mapping for the "notes" section: a visibility flag, the highest note internal id as text,
 * and the note list, whose items are written as "Note" elements inside the list element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using LORREDOR.Displayer.Note;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("notes")]
    public class DocumentNotes
    {
        public bool showNotes;
        public string maxInternalId = string.Empty;

        [XmlArrayItem("Note")]
        public List<NoteModel> list = new List<NoteModel>();

        [XmlIgnore]
        public int MaxInternalId
        {
            // Parses maxInternalId, logging and returning 0 when it is empty or not an integer.
            get
            {
                if (!string.IsNullOrEmpty(maxInternalId))
                {
                    int value;
                    if (int.TryParse(maxInternalId, out value))
                    {
                        return value;
                    }
                    Logger.LogError("Unable to parse max internal id from string : " + maxInternalId + "\n");
                }
                else
                {
                    Logger.LogError("Undefined maxInternalId string\n");
                }

                return 0;
            }
            set
            {
                maxInternalId = value.ToString();
            }
        }
    }
}
