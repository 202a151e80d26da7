/*
 * Keeps a Toggle and one named UIMainController toggle in step in both directions. The Toggle
 * starts from GetToggleState, and user changes go out through TriggerToggle. OnToggleChanged
 * events for this name set isOn, and OnDestroy removes the controller subscription.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

[RequireComponent(typeof(Toggle))]
public class ToggleButton : MonoBehaviour {
    public ToggleName toggle;
    Toggle _toggleComponent;

    void Awake() {
        UIMainController.Instance.OnToggleChanged += OnToggleChanged;
        _toggleComponent = GetComponent<Toggle>();
        _toggleComponent.isOn = UIMainController.Instance.GetToggleState(toggle);
        _toggleComponent.onValueChanged.AddListener((b) => {
            UIMainController.Instance.TriggerToggle(toggle, b);
        });
    }

    void OnDestroy() {
        UIMainController.Instance.OnToggleChanged -= OnToggleChanged;
    }

    private void OnToggleChanged(ToggleName x, bool on)
    {
        if (x == toggle) 
        {
            _toggleComponent.isOn = on;
        }
    }
}

}
