/*
 * Shows this object to match one toggle, or only while every toggle in multiToggles is on. A
 * single toggle takes precedence over the list, and with neither the object is left as it is.
 * After each change the enclosing LORREDORWindowVerticalContent, if there is one, is refreshed so
 * its layout follows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

public class ShowOnToggle : MonoBehaviour {
    public Toggle toggle;
    public Toggle[] multiToggles;

    private LORREDORWindowVerticalContent _container;

    private void Start() {
      _container = GetComponentInParent<LORREDORWindowVerticalContent>();
      if (toggle) {
        toggle.onValueChanged.AddListener((x) => {
          gameObject.SetActive(x);
          if (_container) _container.Refresh();
        });

        gameObject.SetActive(toggle.isOn);
      } else {
        // The length check keeps an empty list from showing the object, because an all-on test
        // over no toggles would come out true.
        if (multiToggles.Length > 0) {
          foreach (Toggle t in multiToggles) {
            t.onValueChanged.AddListener((x) => {
              SetMultiState();
            });
          }
          SetMultiState();
        }
      }
    }

    private void SetMultiState() {
      bool b = true;
      foreach (Toggle t in multiToggles) {
        b = b && t.isOn;
      }
      gameObject.SetActive(b);
      if (_container) _container.Refresh();
    }
  }

}
