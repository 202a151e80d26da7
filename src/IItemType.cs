/// <summary>
/// A named kind of item with settable availability and usage flags.
/// </summary>
public interface IItemType {
    string Name { get; }
    bool IsAvailable { get; set; }
    bool IsUsed { get; set; }
}
