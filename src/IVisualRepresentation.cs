using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The variants of an item grouped by shape, with the one currently shown.
/// </summary>
public interface IVisualRepresentation
{
    IReadOnlyList<IVariant> Laid { get; }
    IReadOnlyList<IVariant> Hanging { get; }
    IReadOnlyList<IVariant> Mannequin { get; }

    /// <summary>Transform holding the variants</summary>
    Transform Root { get; }

    bool HasMultipleVariants { get; }
    ShapeType CurrentShape { get; }
    IVariant CurrentVariant { get; }
    /// <summary>
    /// Default variants are kept per shape; SetDefault shows the one for the given shape.
    /// </summary>
    IVariant DefaultLaid { get; }
    IVariant DefaultHanging { get; }
    IVariant DefaultMannequin { get; }
    int ShapeCount { get; }
    int VariantCount { get; }
    bool ContainsOnlyAnimatedVariants { get; }

    /// <summary>Shows the variant of the given shape and id. Returns false if there is none.</summary>
    bool Set(ShapeType shape, string variantId);

    /// <summary>Shows the default variant of the given shape.</summary>
    bool SetDefault(ShapeType shape);

    /// <summary>
    /// SetPrevious and SetNext step from CurrentVariant; HasMultipleVariants tells whether there is
    /// anything to step to.
    /// </summary>
    void SetPrevious();

    void SetNext();

    void Destroy(bool immediate = false);

    int VariantCountForShape(ShapeType shape);

    int VariantCountForCurrentShape();
}
