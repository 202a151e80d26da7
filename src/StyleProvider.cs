/*
 * Holds a styles list asset plus a resource name and resolves the pair to a value. The
 * Serializable subclasses let stylers expose it as an inspector field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Contains TStylesList object reference and resource name.
/// </summary>
public class StyleProvider<TResource, TStylesList, TNamedStyleResource>
    where TStylesList : StylesList<TResource, TNamedStyleResource>
    where TNamedStyleResource  : NamedStyleResource<TResource>
{

    [SerializeField]
    private TStylesList _stylesListObject;
    [SerializeField]
    private string _resourceName;


    /// <summary>
    /// Tries to get resource. Returns false in case of failure.
    /// </summary>
    public bool Get(out TResource resource)
    {
        // Set first because an out parameter must be assigned on every path, so failure yields
        // default, such as a zero Color or a null FontResource.
        resource = default;

        // A missing list and an unmatched name both give null here, so both return false;
        // otherwise the first entry with that name wins.
        var group = _stylesListObject?.Get(_resourceName);
        if (group != null)
        {
            resource = group.Value;
            return true;
        } 
        return false;
    }
}

[Serializable]
public class FontStyleProvider : StyleProvider<FontResource, FontStylesList, FontStyleResource> { }


[Serializable]
public class ColorStyleProvider : StyleProvider<Color, ColorStylesList, ColorStyleResource> { }


[Serializable]
public class ColorBlockStyleProvider : StyleProvider<ColorBlock, ColorBlockStylesList, ColorBlockStyleResource> { }
