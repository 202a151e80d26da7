using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A variant of an item: one of the 3D shapes an item can show (laid, hanging, on a mannequin...).
/// </summary>
public interface IVariant
{
    string Id { get; }

    /// <summary>Root transform of the variant's objects</summary>
    Transform Transform { get; }

    Vector3 Size { get; }

    bool IsMannequin { get; }

    bool IsDefault { get; }

    /// <summary>Pickables of the variant (the first one is the one selected with the item)</summary>
    List<Pickable> Pickables { get; }

    void Show();

    void Hide();

    /// <summary>
    /// immediate selects destruction at once rather than deferred, and it defaults to false.
    /// </summary>
    void Destroy(bool immediate = false);
}
