using System.Collections.Generic;

/// <summary>
/// A node of the JSON guideline data model (guideline, scene objects, catalog items, shelves).
/// </summary>
public interface IDataObject
{
    /// <summary>
    /// Child nodes form the tree of the guideline data model.
    /// </summary>
    List<IDataObject> Children { get; }
}
