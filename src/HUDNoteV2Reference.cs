using System;

/// <summary>
/// Reference to a note that survives the destruction of the note object: a destroyed note is looked up again by its id.
/// </summary>
[Serializable]
public class HUDNoteV2Reference
{
    /// <summary>
    /// Looks the note up by id only while no live note is held, as after deserialization or after
    /// the note object was destroyed.
    /// </summary>
    public HUDNoteV2 Note
    {
        get
        {
            if (m_note == null && HUDNoteV2Manager.Instance != null)
            {
                m_note = HUDNoteV2Manager.Instance.GetNote(m_noteId);
            }
            return m_note;
        }
    }

    public HUDNoteV2Reference(HUDNoteV2 note)
    {
        m_note = note;
        m_noteId = note.Model.Id;
    }

    private HUDNoteV2 m_note; //Non-serializable member, only a live reference to the note.
    private int m_noteId; //Serializable member, preserves the note id between sessions.

    public override string ToString()
    {
        return m_noteId.ToString();
    }
}
