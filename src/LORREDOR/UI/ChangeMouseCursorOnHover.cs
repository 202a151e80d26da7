/*
 * Switches the UI cursor to the named cursor while the pointer is over this element, and back to
 * the default when it leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI {

    public class ChangeMouseCursorOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        /// <summary>
        /// Must be a name known to the registered cursor; an unknown name logs an error and shows
        /// the default.
        /// </summary>
        public string mouseCursor = "clickableUi";
        private bool _pointerInside = false;

        public void OnPointerEnter(PointerEventData eventData) {
            UIMainController.Instance.Cursor.SetUICursor(mouseCursor);
            _pointerInside = true;
        }

        public void OnPointerExit(PointerEventData eventData) {
            UIMainController.Instance.Cursor.SetUICursor(null);

            _pointerInside = false;
        }

        public void OnDisable() {
            // A disabled element gets no exit event, so the cursor is reset here, but only if this
            // element had set it.
            if (!_pointerInside)
                return;

            UIMainController.Instance?.Cursor?.SetUICursor(null);
        }
    }
}
