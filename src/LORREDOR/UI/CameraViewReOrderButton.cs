/*
 * Drag handle on a camera row. While dragged, the row follows the pointer vertically. On release,
 * the vertical distance becomes a new list index, which is sent as a move command. Scrolling is
 * disabled for the duration of the drag.
 */
using LORREDOR.Displayer.Commands;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORREDOR.UI {
	public class CameraViewReOrderButton : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
		private float _cameraViewTransformHeight;
		private Transform _cameraViewTransform;

		private Vector3 _initialPosition;
		private ScrollRect _scroll;

		private int _siblingIndex;
		private LORREDORWindowVerticalContent _verticalContent;

		protected override void Awake() {
			_cameraViewTransform = transform.parent;
			_scroll = GetComponentInParent<ScrollRect>();
			_verticalContent = GetComponentInParent<LORREDORWindowVerticalContent>();
			_cameraViewTransformHeight = _cameraViewTransform.GetComponent<RectTransform>().rect.height;
		}

		public void OnBeginDrag(PointerEventData eventData) {
			_scroll.enabled = false;
			_initialPosition = _cameraViewTransform.localPosition;
			_siblingIndex = _cameraViewTransform.GetSiblingIndex();
			// Moving the row to last sibling draws it above the other rows; OnEndDrag restores the
			// recorded index first.
			_cameraViewTransform.SetAsLastSibling();
		}

		public void OnDrag(PointerEventData eventData) {
			var dP = eventData.position - eventData.pressPosition;
			_cameraViewTransform.transform.localPosition = _initialPosition + Vector3.up * dP.y;
		}

		public void OnEndDrag(PointerEventData eventData) {
			ActivityLogger.Instance.Log("cameraModal_button_dragCameraButton", true);
			_cameraViewTransform.SetSiblingIndex(_siblingIndex);
			var dP = eventData.position - eventData.pressPosition;
			var siblingIndexOffsetF = (_cameraViewTransformHeight + _verticalContent.spacing);
			// One step equals one row height plus the spacing. With height 40 and spacing 10,
			// dragging up 120 gives round(2.4) = 2. Screen y grows upward, so the row moves two
			// places toward index 0.
			var siblingIndexOffset = Mathf.RoundToInt(dP.y / siblingIndexOffsetF);
			var newSiblingIndex = Mathf.Clamp(_siblingIndex - siblingIndexOffset, 0,
				_cameraViewTransform.parent.childCount);
			if(newSiblingIndex != _siblingIndex) {
				CommandManager.GetInstance().SetCommand<MoveCameraWayPointCommand>(new object[] {
					_siblingIndex, newSiblingIndex
				});
			}

			_scroll.enabled = true;
			_verticalContent.Refresh();
		}
	}
}
