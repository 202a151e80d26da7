using System.Collections.Generic;

/// <summary>
/// Contains some helper methods to translate item lists between Unity
/// and Obj-C, Java side. Useful for GetAssets, GetPropositions requests.
/// </summary>
public interface IElementList<T> where T : IElement
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    /// <summary>
    /// Elements has no setter; Populate is the member that fills it.
    /// </summary>
    List<T> Elements
    {
        get;
    }

    #endregion
}
