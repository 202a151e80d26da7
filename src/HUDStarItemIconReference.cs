using System;

/// <summary>
/// Reference to a star icon that survives the destruction of the icon object: a destroyed icon is looked up again by its id.
/// </summary>
[Serializable]
public class HUDStarItemIconReference
{
    public HUDStarItemIcon StarIcon
    {
        get
        {
            // With no controller instance the lookup is skipped and null is returned. While the
            // cache stays null, each access tries the lookup again.
            if (m_starIcon == null && HUDStarItemIconsController.Instance != null)
            {
                m_starIcon = HUDStarItemIconsController.Instance.GetStarIcon(m_starIconId);
            }
            return m_starIcon;
        }
    }

    public int Id
    {
        get { return m_starIconId; }
    }

    public HUDStarItemIconReference(HUDStarItemIcon starIcon)
    {
        m_starIcon = starIcon;
        // starIcon must be non-null.
        m_starIconId = starIcon.Id;
    }

    private HUDStarItemIcon m_starIcon; //Non-serializable member, only a live reference to the icon.
    [UnityEngine.SerializeField]
    private int m_starIconId; //Serializable member, preserves the icon id between sessions.

    public override string ToString()
    {
        return m_starIconId.ToString();
    }
}
