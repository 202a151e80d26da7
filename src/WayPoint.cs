using UnityEngine;

/// <summary>
/// Plain mutable holder; the constructor stores the rotation as given, without normalizing it.
/// </summary>
public class WayPoint
{
    public Vector3 position;
    public Quaternion rotation;

    /// <summary>
    /// Constructor for WayPoint class, a lightweight class used to save the position and rotation of an item
    /// </summary>
    /// <param name="position"> position of the WayPoint </param>
    /// <param name="rotation"> rotation of the WayPoint </param>
    public WayPoint(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
}
