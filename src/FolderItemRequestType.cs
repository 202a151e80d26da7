/// <summary>
/// Kind of folder request a folder filter names: Catalog or Personal.
/// </summary>
public enum FolderItemRequestType
{
    Catalog,
    Personal
}
