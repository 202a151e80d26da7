/*
 * Keeps a Toggle looking highlighted while it is on. Whenever its value changes, it swaps the
 * toggle's normal color for its highlighted color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    [RequireComponent(typeof(Toggle))]
    public class KeepToggleHighlightedWhenOn : MonoBehaviour
    {
        Toggle _toggle;
        Color _highlightedColor;
        Color _normalColor;
        // Use this for initialization
        void Start()
        {
            _toggle = GetComponent<Toggle>();
            // The colors are captured once in Start. Later edits to the toggle's normal color are
            // overwritten on the next value change.
            _highlightedColor = _toggle.colors.highlightedColor;
            _normalColor = _toggle.colors.normalColor;
            _toggle.onValueChanged.AddListener(KeepHighlighted);

            // Applies the current state at once, so a toggle that starts on shows highlighted.
            KeepHighlighted(_toggle.isOn);
        }

        void KeepHighlighted(bool active)
        {
            var colors = _toggle.colors;
            if (active)
            {
                colors.normalColor = _highlightedColor;
            }
            else
            {
                colors.normalColor = _normalColor;
            }
            _toggle.colors = colors;
        }
    }
}
