using System;

/// <summary>
/// Reference to a ruler that survives the destruction of the ruler object: a destroyed ruler is looked up again by its id.
/// </summary>
[Serializable]
public class HUDRulerReference
{
    public HUDRuler Ruler
    {
        get
        {
            // Lookup runs on every access while the cached reference is null, so a lookup that
            // finds nothing is retried next time.
            if (m_ruler == null)
            {
                m_ruler = HUDRuler.GetRuler(m_rulerId);
            }
            return m_ruler;
        }
    }

    public HUDRulerReference(HUDRuler ruler)
    {
        m_ruler = ruler;
        // ruler must be non-null; only the id is kept across sessions.
        m_rulerId = ruler.Id;
    }

    private HUDRuler m_ruler; //Non-serializable member, only a live reference to the ruler.
    private int m_rulerId; //Serializable member, preserves the ruler id between sessions.

    public override string ToString()
    {
        return m_rulerId.ToString();
    }
}
