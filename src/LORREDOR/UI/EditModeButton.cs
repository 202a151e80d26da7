/*
 * Binds a Toggle to one value of the shared editMode. The toggle starts on when that value
 * matches. It turns on when editMode changes to this mode, and off when OnValueWillChange reports
 * this mode.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

  [RequireComponent(typeof(Toggle))]
  public class EditModeButton : MonoBehaviour {
    public EditMode mode;

    void Awake() {
      var toggleComponent = GetComponent<Toggle>();
      toggleComponent.isOn = UIMainController.Instance.editMode.Value == mode;

      UIMainController.Instance.editMode.OnValueChanged += (x) => {
        if (x == mode)
          toggleComponent.isOn = true;
      };

      UIMainController.Instance.editMode.OnValueWillChange += (x) => {
        if (x == mode)
          toggleComponent.isOn = false;
      };

      // Any change of the toggle, on or off, writes this button's mode into editMode.
      toggleComponent.onValueChanged.AddListener((value) => {
        UIMainController.Instance.editMode.Value = mode;
      });
    }

  }

}
