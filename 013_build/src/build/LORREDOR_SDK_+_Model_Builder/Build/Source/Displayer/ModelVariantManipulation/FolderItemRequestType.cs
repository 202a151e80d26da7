public enum FolderItemRequestType
{
    CATALOG,
    PERSONAL_GUIDELINES
}
