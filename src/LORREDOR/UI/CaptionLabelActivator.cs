/*
 * Shows or hides a child caption label to match the shared displayCaptionLabels setting, and can
 * turn off the Tooltip while the caption is shown. Awake caches the Tooltip, the child Text and
 * its LayoutElement, then subscribes ShowLabel to the setting, and OnEnable applies the current
 * value. When the label is shown, a coroutine waits for the end of the frame. It then fills the
 * label from the localized tooltip text and sets the layout's minimum height to the measured text
 * height.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

  public class CaptionLabelActivator : MonoBehaviour {

    Text _label;
    LayoutElement _labelLayout;
    Tooltip _tooltip;

    [SerializeField] private bool _deactivateTooltipWhenCaptionIsActive;

    void Awake() {
      _tooltip = GetComponent<Tooltip>();
      _label = GetComponentInChildren<Text>();
      _labelLayout = _label != null ? _label.GetComponent<LayoutElement>() : null;

      // Without both the text and its layout there is nothing to size, so the component disables
      // itself and skips the subscription.
      if (_label == null || _labelLayout == null) {
        Debug.LogError("CaptionLabelActivator requires a child text component with a LayoutElement", this);
        enabled = false;
        return;
      }

      LORREDOR.UI.Interface.UIMainController.Instance.displayCaptionLabels.OnValueChanged += ShowLabel;
    }

    void OnEnable() {
      ShowLabel(LORREDOR.UI.Interface.UIMainController.Instance.displayCaptionLabels.Value);
    }

    void ShowLabel(bool state) {
      _label.gameObject.SetActive(state);

      // Coroutines cannot start on an inactive object, so text and height are prepared only while
      // the object is visible and the label is being shown.
      if (this.gameObject.activeInHierarchy && state) this.StartCoroutine(this.PrepareLabel());

      if (_tooltip && _deactivateTooltipWhenCaptionIsActive) _tooltip.enabled = !state;
    }

    private IEnumerator PrepareLabel() {
      // Waiting until the end of the frame lets the label's rect reach its laid-out size before it
      // is used for measuring.
      yield return new WaitForEndOfFrame();

      if (_tooltip) {
        string text = LORREDOR.UI.Interface.UIMainController.Instance.Localize(_tooltip.tooltip);
        // Cuts the text just before a '[' that is not the first character, and also drops the
        // character before it: "Move [M]" has '[' at index 5 and becomes "Move".
        if (text.IndexOf('[') > 0) text = text.Substring(0, text.IndexOf('[') - 1);
        // A result that still starts with "guideline." is shown as "-".
        if (text.StartsWith("guideline.")) text = "-";
        _label.text = text;
      }

      TextGenerator tg = new TextGenerator();
      var settings = _label.GetGenerationSettings(_label.rectTransform.rect.size);
      // The height is measured for the label's current rect size with its own text settings, and
      // the layout then reserves at least that much.
      float height =  tg.GetPreferredHeight(_label.text, settings);

      _labelLayout.minHeight = height;

    }
  }

}
