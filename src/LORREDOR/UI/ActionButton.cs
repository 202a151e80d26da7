/*
 * Turns a click on the required Button into a named action: Start adds a listener that passes the
 * action field to UIMainController.TriggerAction.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

  [RequireComponent(typeof(Button))]
  public class ActionButton : MonoBehaviour {
    public ActionName action;

    protected Button _button;

    protected virtual void Start() {
      _button = GetComponent<Button>();

      _button.onClick.AddListener(() => {
        UIMainController.Instance.TriggerAction(action);
      });
    }
  }

}
