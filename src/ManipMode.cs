/// <summary>
/// Current manipulation mode of the manipulations manager (the edit tool chosen in the UI).
/// </summary>
public enum ManipMode
{
    /// <summary>
    /// Select is the mode the manager starts in and falls back to.
    /// </summary>
    Select,
    Move,
    Rotate,
    Scale,
    PutToScale,
    PushPull,
    Align,
    Spacing,
    Ruler,
    MoveRuler,
    Note,
    Zone,
    ModifyItem
}
