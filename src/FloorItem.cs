using LORREDOR.Displayer;
using UnityEngine;

/// <summary>
/// Behaviour used to create the floor that is displayed
/// in CreateSpace and any other workspace.
/// It is a singleton
/// </summary>
public class FloorItem : Item 
{
    /// <summary>
    /// Reference of the unique instance
    /// </summary>
    private static FloorItem m_instance;

    /// <summary>
    /// Reference of the unique instance
    /// </summary>
    public static FloorItem Instance
    {
        get
        {
            // Null until a FloorItem has run Awake.
            return m_instance;
        }
    }

    /// <summary>
    /// Define wether to show this item or not
    /// </summary>
    public bool Show
    {
        get
        {
            return IsVisible;
        }
        set
        {
            IsVisible = value;

            // Only hiding makes this call; showing the floor again leaves the raycast setting
            // unchanged.
            if (!IsVisible)
            {
                IgnoreRayCastInternal(false);
            }
        }
    }

    /// <summary>
    /// Ensure floor can't have blister
    /// </summary>
    public override bool CanHaveBlisterBehaviour
    {
        get
        {
            return false;
        }
    }

    #region Unity Methods

    public override void Awake()
    {
        base.Awake();

        // A later FloorItem only logs an error; the first stays as Instance. The duplicate has
        // still run base.Awake but never sets m_isLoaded.
        if (m_instance != null)
        {
            Logger.LogError("FloorItem must be a singleton\n");
            return;
        }
        
        m_instance = this;
        m_isLoaded = true;
    }
    #endregion
}
