/// <summary>
/// Which axis of the item's asset is mapped to the up axis of the item.
/// The mappings from Right to Backward are cycled in this order by the RotateAxis command.
/// Stored by name in the scene document (upAxisMapping attribute).
/// </summary>
public enum UpAxisMapping
{
    None,       // the asset keeps its own orientation
    Right,      // asset +X is up
    Left,       // asset -X is up
    Up,         // asset +Y is up (default)
    Bottom,     // asset -Y is up
    Forward,    // asset +Z is up
    Backward,   // asset -Z is up
    /// <summary>
    /// Not a mapping: its value equals the number of entries before it (7), so it can bound loops
    /// over the enum.
    /// </summary>
    COUNT
}
