/*
 * Element filter for catalog item queries. Ids, text, folder ids and Codes1 narrow the result, and
 * Sort and Order arrange it. The request type and the guideline or composite id choose the kind of
 * query.
 */
using System.Collections.Generic;

public interface ICatalogItemFilter : IElementFilter
{
    IList<string> Ids
    {
        get;
    }

    string Text
    {
        get;
    }

    CatalogItemRequestType? ItemsRequestType
    {
        get;
    }

    bool RequestAsset
    {
        get;
    }

    bool RequestCompositeSource { get; }

    IList<string> FolderIds
    {
        get;
    }

    IList<string> Codes1
    {
        get;
    }

    string Sort
    {
        get;
    }

    string Order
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

    /// <summary>
    /// Page and ItemsPerPage are settable, so a caller can change them between requests.
    /// </summary>
    int Page
    {
        get;
        set;
    }

    int ItemsPerPage
    {
        get;
        set;
    }
}
