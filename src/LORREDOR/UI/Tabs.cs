/*
 * A tab that shows its toolbar while its Toggle is on and decides which of its sibling tabs starts
 * selected. Awake sets the label text, if one is given, and runs that selection. Select is the
 * single entry point for both code and user clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

[RequireComponent(typeof(Toggle))]
public class Tabs : MonoBehaviour {

    public GameObject toolbar;
    public string text;
    public bool selectFirstActive;

    public bool IsSelected {
        get {
            return gameObject.activeInHierarchy && _toggle.isOn;
        }
    }

    Text _label;
    Toggle _toggle;

    protected virtual void Awake() {
        _label = GetComponentInChildren<Text>();
        if (_label != null && !string.IsNullOrEmpty(text))
            _label.text = text;
        SelectActiveTab();
    }

    protected void SelectActiveTab() {
        // Collects the Tabs under the parent, which takes in this tab and its siblings.
        Tabs[] tabs = transform.parent.GetComponentsInChildren<Tabs>();
        // The first active tab is selected and every later active tab deselected, so for active
        // tabs A, B and C, A is chosen.
        if (selectFirstActive) {
            bool alreadyActiveTabFound = false;
            foreach (var item in tabs) {
                if (item.gameObject.activeSelf) {
                    item.Select(!alreadyActiveTabFound);
                    alreadyActiveTabFound = true;
                }
            }
        }
        else {
            // Every active tab is deselected, then the last one found is selected, so for A, B and
            // C that is C.
            Tabs foundTab = null;
            foreach (var item in tabs) {
                if (item.gameObject.activeSelf) {
                    item.Select(false);
                    foundTab = item;
                }
            }
            if (foundTab)
                foundTab.Select(true);
        }
    }

    public void Select(bool state) {
        if (_toggle == null) {
            _toggle = GetComponent<Toggle>();
            // The toggle is fetched and subscribed on first use, so user clicks also go through
            // Select.
            _toggle.onValueChanged.AddListener(Select);
        }
        // When the toggle already has the wanted state the toolbar is set directly; otherwise
        // setting isOn fires onValueChanged, which calls Select again with the same state and ends
        // in this branch.
        if (state == _toggle.isOn) {
            Activate(state);
        }
        else
            _toggle.isOn = state;
    }

    void Activate(bool state) {
        toolbar.SetActive(state);
    }

}

}
