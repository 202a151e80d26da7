public interface IFolderItem : IElement
{
    // Root if null
    string ParentId
    {
        get;
    }

    /// <summary>
    /// Color is a string here, unlike the UnityEngine Color used on ICatalogItem.
    /// </summary>
    string Color
    {
        get;
    }
}
