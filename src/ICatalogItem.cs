/*
 * Read view of a catalog item with element identity and thumbnail, plus codes, kind flags
 * (blister, shelf talker, plan or poster, glorifier), enabled and archived status, folder, size,
 * 3D model, texture, optional colours, stock, zone, behaviour, markets and composite source. Size,
 * CompositeSource and VariantInfoLists are the only settable members, so a caller can fill them in
 * after the item is built.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ICatalogItem : IElementWithThumbnail
{
    string Code1
    {
        get;
    }

    string Code3
    {
        get;
    }

    bool IsBlister
    {
        get;
    }

    bool IsShelfTalker
    {
        get;
    }

    bool IsPlanOrPoster
    {
        get;
    }

    bool IsGlorifier
    {
        get;
    }

    bool IsEnabled
    {
        get;
    }

    bool IsArchived
    {
        get;
    }

    string FolderId
    {
        get;
    }

    Vector3 Size
    {
        get;
        set;
    }

    IModel3D Model3D
    {
        get;
    }

    IImageAsset Texture
    {
        get;
    }

    Color? Color
    {
        get;
    }

    Color? CustomColor
    {
        get;
    }

    int Stock
    {
        get;
    }

    string Zone
    {
        get;
    }

    string Behaviour
    {
        get;
    }

    List<string> MarketIdList
    {
        get;
    }

    string CompositeSourceUrl
    {
        get;
    }

    string CompositeSource
    {
        get;
        set;
    }

    bool HasVariantInfo
    {
        get;
    }

    bool ShouldRequestVariants { get; }

    IVariantInfoLists VariantInfoLists
    {
        get;
        set;
    }
}
