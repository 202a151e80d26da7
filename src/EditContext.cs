/// <summary>
/// Guideline has value 0, so a default-initialized field reads as Guideline.
/// </summary>
public enum EditContext
{
    Guideline,
    Composite
}
