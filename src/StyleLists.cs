/*
 * Closes StylesList over ColorBlock, Color and FontResource so each can be created as an asset
 * from the UIStyler menu; FontResource pairs a font with its size.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "ColorBlockStylesList", menuName = "UIStyler/ColorBlockStylesList")]
public class ColorBlockStylesList : StylesList<ColorBlock, ColorBlockStyleResource> { }


[CreateAssetMenu(fileName = "ColorStylesList", menuName = "UIStyler/ColorStylesList")]
public class ColorStylesList : StylesList<Color, ColorStyleResource> { }


[System.Serializable]
public class FontResource
{
    [SerializeField]
    private Font _font;
    [SerializeField]
    private int _size;

    public Font Font => _font;
    /// <summary>
    /// Written to Text.fontSize by TextStyler without any range check.
    /// </summary>
    public int Size => _size;
}


[CreateAssetMenu(fileName = "FontStylesList", menuName = "UIStyler/FontStylesList")]
public class FontStylesList : StylesList<FontResource, FontStyleResource> { }
