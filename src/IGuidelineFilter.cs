/*
 * Element filter for guidelines by folder id and guideline types.
 */
using System.Collections.Generic;

public interface IGuidelineFilter : IElementFilter
{
    string FolderId
    {
        get;
    }

    IList<string> GuidelineTypes
    {
        get;
    }
}
