using System.Collections.Generic;

/// <summary>
/// For value types an out-of-range index yields default, such as 0 for int, not null.
/// </summary>
public static class GenericExtensions{
    /// <summary>
    /// Save getter; Returns the item at the specified index. If the index is out of range, returns null.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="items"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static T SafeGet<T>(this List<T> items, int index) =>
         items != null && index >= 0 && index < items.Count ? items[index] : default;
}
