/// <summary>
/// Element filter for folders that adds a request kind and guideline or composite ids.
/// </summary>
public interface IFolderItemFilter : IElementFilter
{
    FolderItemRequestType? FoldersRequestType
    {
        get;
    }

    string GuidelineId
    {
        get;
    }

    string Composite3dId
    {
        get;
    }
}
