/*
 * Guideline contract with a thumbnail, filled from a serialized string by Populate.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// It exposes its campaign id, optional start and end dates, a campaign-dates flag, market, linked
/// folder and brand id lists, and a source URL with migration and last-save data.
/// </summary>
public interface IGuideline : IElementWithThumbnail
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    string CampaignId
    {
        get;
    }

    DateTime? StartDate
    {
        get;
    }

    DateTime? EndDate
    {
        get;
    }

    bool UseCampaignDates
    {
        get;
    }

    List<string> MarketIdList
    {
        get;
    }

    List<string> LinkedFolderIdList
    {
        get;
    }

    List<string> LinkedBrandIdList
    {
        get;
    }

    string SourceUrl
    {
        get;
    }

    bool IsMigratedFromV4
    {
        get;
    }

    DateTime? SourceLastSaveDateUTC
    {
        get;
    }

    #endregion
}
