/*
 * Base criteria shared by element filters: root folder, brand, type and market id lists, plus
 * optional enabled and archived flags.
 */
using System.Collections.Generic;

public interface IElementFilter
{
    IList<string> RootFolderIds
    {
        get;
    }

    IList<string> BrandIds
    {
        get;
    }

    IList<string> Types
    {
        get;
    }

    IList<string> MarketIds
    {
        get;
    }

    bool? IsEnabled
    {
        get;
    }

    bool? IsArchived
    {
        get;
    }
}
