/// <summary>
/// How an item was dropped on its parent (the snap used). Stored by name in the scene document (dropSnapType attribute).
/// </summary>
public enum DropSnapType
{
    /// <summary>
    /// Members are stored by name, so renaming one breaks reading documents that use the old name.
    /// </summary>
    Default,        // dropped on a surface
    Pivot,          // snapped on a pivot snap collider
    HangerPivot,    // snapped on a hanger pivot snap collider
    Axis,           // snapped on an axis snap collider
    TopEdge,        // snapped on a top edge snap collider
    Vertex,         // snapped on a vertex snap collider
    Floor,          // dropped on the floor
    Shelf           // dropped on a shelf
}
