public enum EditContext
{
    GUIDELINE,
    COMPOSITE
}
