/*
 * Applies a named ColorBlock from a provider to the sibling Selectable, the same way GraphicStyler
 * handles color. It is set in Awake and re-applied on each OnValidate. When the provider, list or
 * name does not resolve, the colors stay unchanged and a warning is logged only in play mode.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Selectable))]
[DisallowMultipleComponent]
public class SelectableStyler : MonoBehaviour
{
    [SerializeField]
    private ColorBlockStyleProvider _colorBlockStyleProvider;

    private Selectable _selectable;


    #region MonoBehaviour methods

    private void Awake()
    {
        ApplyStyle();
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Get component and apply style.
    /// </summary>
    private void ApplyStyle()
    {
        if (_selectable == null) {
            _selectable = GetComponent<Selectable>();
        }

        ColorBlock resource;
        if (_colorBlockStyleProvider != null && _colorBlockStyleProvider.Get(out resource))
        {
            // Assigns the block as a whole, so every state color, the multiplier and the fade
            // duration come from the style.
            _selectable.colors = resource;
        } 
        else if (Application.isPlaying)
        {
            Debug.LogWarning("Cannot find style to apply for selectable " + name, this);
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
