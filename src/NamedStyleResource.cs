/*
 * Pairs a name with a style value; the Serializable subclasses close the generic so Unity can
 * serialize font, color and color-block entries.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NamedStyleResource<TResource>
{
    [SerializeField]
    public string Name;
    [SerializeField]
    public TResource Value;
}

[Serializable]
public class FontStyleResource : NamedStyleResource<FontResource> { }


[Serializable]
public class ColorStyleResource : NamedStyleResource<Color> { }


[Serializable]
public class ColorBlockStyleResource : NamedStyleResource<ColorBlock> { }
