/// <summary>
/// Type of a scene object in the JSON guideline data model (written by name).
/// </summary>
public enum SceneObjectType
{
    /// <summary>
    /// Values are serialized by name, so renaming a member changes the stored data.
    /// </summary>
    catalogItem,
    shelf,
    bay,
    modeledStore
}
