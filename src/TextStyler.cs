/*
 * Extends GraphicStyler to also set a Text's font and size from a named font style once the color
 * has been applied. Each style resolves separately, so one can apply while the other only warns.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class TextStyler : GraphicStyler
{
    [SerializeField]
    private FontStyleProvider _fontStyleProvider;


    protected override void ApplyStyle()
    {
        base.ApplyStyle();

        var text = (Text)_graphic;
        FontResource resource;
        if (_fontStyleProvider != null && _fontStyleProvider.Get(out resource))
        {
            text.font = resource.Font;
            // The stored size is written as is, with no clamping.
            text.fontSize = resource.Size;
        }
        else if (Application.isPlaying)
        {
            Debug.LogWarning("Cannot find font style to apply for text " + name, this);
        }
    }

    #region Unity time ApplyStyle methods

    private void OnValidate()
    {
        ApplyStyle();
    }

    #endregion
}
