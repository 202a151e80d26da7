/*
 * An item icon with a pool id and a lazily created, cached reference object, used by the star icon
 * controller to find and restore icons.
 */
using LORREDOR;
using UnityEngine;

public class HUDStarItemIcon : HUDItemIcon
{
    private int m_id;

    private HUDStarItemIconReference m_reference;

    public int Id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public HUDStarItemIconReference Reference
    {
        get
        {
            if (m_reference == null)
            {
                m_reference = new HUDStarItemIconReference(this);
            }
            return m_reference;
        }
    }
}
