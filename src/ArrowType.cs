/// <summary>
/// Heads drawn on a HUD arrow.
/// </summary>
public enum ArrowType
{
    /// <summary>
    /// First member, so it is the value of a default ArrowType.
    /// </summary>
    None,       // a plain line
    Single,     // a head at the end
    Double      // a head at each end
}
