/*
 * Campaign contract: Populate fills it from a serialized string, then it is read for its name and
 * its start and end dates.
 */
using System;

public interface ICampaign
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    string Name
    {
        get;
    }

    DateTime StartDate
    {
        get;
    }

    DateTime EndDate
    {
        get;
    }
    #endregion
}
