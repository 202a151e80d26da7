/// <summary>
/// An item kind whose name is fixed at construction and must be non-empty; null or empty throws
/// ArgumentException, and both flags default to false.
/// </summary>
public class ItemType : IItemType {
    public ItemType(string name, bool isAvailable = false, bool isUsed = false) {
        if (string.IsNullOrEmpty(name)) {
            throw new System.ArgumentException("name");
        }
        
        Name = name;
        IsAvailable = isAvailable;
        IsUsed = isUsed;
    }

    public string Name { get; }
    public bool IsAvailable { get; set; }
    public bool IsUsed { get; set; }
}
