/// <summary>
/// Where on an axis snap collider the snapped pivot is placed.
/// </summary>
public enum AxisSnapColliderAnchorPosition
{
    Center,     // the center of the collider
    Top         // the top of the collider
}
