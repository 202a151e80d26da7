/*
 * Nested string dictionary of locale data, filled from a serialized string by Populate.
 */
using System.Collections.Generic;

public interface ILocales
{
    Dictionary<string, Dictionary<string, string>> Dictionary
    {
        get;
    }

    #region Json and xml serialization

    void Populate(string serializedSource);

    #endregion
}
