/*
 * Header strip of a note window. It appears when the pointer enters and hides a set time after the
 * pointer leaves. Pressing it marks the note as edited, and dragging moves the note. During a drag
 * the window's own position refresh is paused, and the final local position is stored as the
 * note's screen offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI {
	public class NoteHeader : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
		IBeginDragHandler, IDragHandler, IEndDragHandler {
		public GameObject header;

		public bool _hover;
		private NoteWindow _note;
		public float timer = 3;
		private float _timer = -1;

		private Vector2 _initialOffset;
		public Vector2 dV = default;

		protected override void Start() {
			_note = GetComponentInParent<NoteWindow>();
			base.Start();
			header.SetActive(false);
		}

		private void Update() {
			// The countdown runs only while the header is not hovered and restarts from timer on
			// each enter, so by default the header lingers about three seconds after the pointer
			// leaves.
			if(!_hover && header.activeSelf) {
				_timer -= Time.deltaTime;
				if(_timer < 0) {
					header.SetActive(false);
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData) {
			_hover = true;
			_timer = timer;
			header.SetActive(true);
		}

		public void OnPointerExit(PointerEventData eventData) {
			_hover = false;
		}

		public void OnPointerDown(PointerEventData eventData) {
			UIMainController.Instance.SetEditedNote(_note.Controller, _note.RemoveNote);
		}

		public void OnBeginDrag(PointerEventData eventData) {
			_initialOffset = transform.localPosition;
			_note.DisablePositionRefresh = true;
		}

		public void OnDrag(PointerEventData eventData) {
			dV = (eventData.position - eventData.pressPosition);
			transform.localPosition = _initialOffset + (eventData.position - eventData.pressPosition);
			UIMainController.ForceInsideScreen(transform);
			_note.RefreshArrow();
		}

		public void OnEndDrag(PointerEventData eventData) {
			// Position refresh resumes before the new offset is stored on the note's controller.
			_note.DisablePositionRefresh = false;
			_note.Controller.SetScreenPositionOffset(transform.localPosition);
		}
	}
}
