/*
 * Tints a list of extra graphics along with the toggle's own transition. While the toggle is on,
 * every listed graphic gets one color. While it is off, they follow the selection-state colors.
 * Awake stores the "on" color, hooks value changes and records each graphic's activeSelf. Every
 * path ends in ColorTween, and Update re-applies the tint when a listed graphic becomes active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiTargetToggle : Toggle
{


    [SerializeField]
    private List<Graphic> _targetGraphics;

    private Color _activeColor;
    private Dictionary<Graphic, bool> _targetGraphicsActiveState = new Dictionary<Graphic, bool>();

    protected override void Awake()
    {
        base.Awake();

        // The pressed color is read once here, so later edits to colors do not change the "on"
        // tint.
        _activeColor = colors.pressedColor;


        onValueChanged.AddListener(OnValueChanged);

        // Save initial active state
        _targetGraphicsActiveState = new Dictionary<Graphic, bool>();
        foreach (var g in _targetGraphics)
        {
            if (g == null)
                continue;
            // Dictionary.Add throws if the same graphic appears twice in the list.
            _targetGraphicsActiveState.Add(g, g.gameObject.activeSelf);
        }
    }

    public void OnValueChanged(bool isOn)
    {
        if (isOn)
        {
            // While on, DoStateTransition picks the active color whatever state is passed, so the
            // state only matters to the base transition.
            DoStateTransition(currentSelectionState, true);
        }
        else
        {
            DoStateTransition(SelectionState.Normal, true);
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        if (isOn)
        {
            ColorTween(_activeColor, instant);
        }
        else
        {

            // Any state not listed keeps white, and white multiplied by graphic.color leaves that
            // color unchanged.
            Color tintColor = Color.white;
            switch (state)
            {
                case SelectionState.Normal:
                    tintColor = colors.normalColor;
                    break;
                case SelectionState.Highlighted:
                    tintColor = colors.highlightedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = colors.disabledColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = colors.pressedColor;
                    break;
                default:
                    break;
            }

            ColorTween(tintColor, instant);
        }
    }

    private void ColorTween(Color targetColor, bool instant)
    {
        if (_targetGraphics == null)
            return;

        foreach (var graphic in _targetGraphics)
        {
            if (graphic == null)
            {
                continue;
            }
            // For example, a pressedColor of (0.8,0.8,0.8,1) times a white graphic gives
            // (0.8,0.8,0.8,1).
            Color graphicTargetColor = targetColor * graphic.color;
            graphic.CrossFadeColor(graphicTargetColor, instant ? 0f : colors.fadeDuration, true, true);
        }
    }

    private void Update()
    {
        if (!Application.isPlaying)
            return;

        bool activeChanged = false;
        foreach (var graphic in _targetGraphics)
        {
            if (graphic == null)
                continue;
            bool hadActiveState;
            if (_targetGraphicsActiveState.TryGetValue(graphic, out hadActiveState))
            {
                // Only an inactive-to-active change counts, and a graphic with no stored entry is
                // just recorded.
                if (!hadActiveState && graphic.gameObject.activeSelf)
                {
                    activeChanged = true;
                }
            }
            _targetGraphicsActiveState[graphic] = graphic.gameObject.activeSelf;
        }

        if (activeChanged)
        {
            DoStateTransition(currentSelectionState, true);
        }
    }
}
