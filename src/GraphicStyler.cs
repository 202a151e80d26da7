/*
 * Copies a named color from a style provider onto the sibling Graphic. It runs in Awake and again
 * on each OnValidate, so inspector edits show at once. If nothing resolves, it warns only in play
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Graphic))]
[DisallowMultipleComponent]
public class GraphicStyler : MonoBehaviour
{
    [SerializeField]
    private ColorStyleProvider _colorStyleProvider;

    /// <summary>
    /// Fetched lazily in ApplyStyle, which OnValidate may call before Awake; TextStyler casts it
    /// after base.ApplyStyle.
    /// </summary>
    protected Graphic _graphic;


    #region MonoBehaviour methods

    private void Awake()
    {
        ApplyStyle();
    }

    #endregion


    #region Protect methods

    /// <summary>
    /// Get component and apply style.
    /// </summary>
    protected virtual void ApplyStyle()
    {
        if (_graphic == null) {
            _graphic = GetComponent<Graphic>();
        }

        Color resource;
        if (_colorStyleProvider != null && _colorStyleProvider.Get(out resource))
        {
            _graphic.color = resource;
        } 
        else if(Application.isPlaying)
        {
            Debug.LogWarning("Cannot find style to apply for graphic " + name, this);
        }
    }


    #endregion


    #region Unity time ApplyStyle methods

    private void OnValidate()
    {
        ApplyStyle();
    }

    #endregion
}
