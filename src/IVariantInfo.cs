/*
 * Describes one item variant: id, name, variant and shape type, size, 3D model, texture, colour,
 * crop area, edge rounding and default flag.
 */
using System;
using UnityEngine;
using LORREDOR.Displayer.VO.Model3D.Resource;

public interface IVariantInfo
{
    string Id
    {
        get;
    }

    string Name
    {
        get;
    }

    VariantType Type
    {
        get;
    }

    ShapeType ShapeType
    {
        get;
    }

    Vector3 Size
    {
        get;
    }

    IModel3D Model3D
    {
        get;
    }

    /// <summary>
    /// Texture, Color and IsDefault are settable, so they can change after the variant is built.
    /// </summary>
    IImageAsset Texture { get; set; }

    Color Color { get; set; }

    CropArea CropArea
    {
        get;
    }

    int EdgeRoundingLevel
    {
        get;
    }

    bool IsDefault { get; set; }
}
