using UnityEngine;

/// <summary>
/// Transform extensions.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// Bounds of the renderers of the hierarchy, in the space of the transform (see MiscUtils.GetHierarchicalBounds).
    /// </summary>
    public static Bounds GetHierarchicalBounds(this Transform transform)
    {
        // Forwards to MiscUtils so the query can be written as a Transform method.
        return LORREDOR.Utils.MiscUtils.GetHierarchicalBounds(transform);
    }
}
