/// <summary>
/// An object of the scene in the JSON guideline data model: its type and the note attached to it.
/// </summary>
public interface ISceneObject : IDataObject
{
    SceneObjectType ObjectType { get; }

    /// <summary>
    /// NoteComment is settable, while ObjectType stays fixed for the object.
    /// </summary>
    string NoteComment { get; set; }
}
