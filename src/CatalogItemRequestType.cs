/// <summary>
/// Kinds of catalog item request an item filter can name: guideline load, composite load or search.
/// </summary>
public enum CatalogItemRequestType
{
    GUIDELINE_LOAD,
    COMPOSITE_LOAD,
    SEARCH
}
