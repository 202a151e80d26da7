using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORREDOR.UI
{
	/// <summary>
	/// Edit and delete buttons of a measure label, shown while the mouse is over the label when enabled.
	/// </summary>
	public class MeasureButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public Image editImage;
		public Button delete;
		public Button edit;
		public bool enableEdit;
		public bool enableDelete;

		private bool _hover;

		/// <summary>
		/// True while the mouse is over the buttons
		/// </summary>
		public bool Hover { get { return _hover; } }

		private void Awake()
		{
			Refresh();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			_hover = true;
			Refresh();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_hover = false;
			Refresh();
		}

		/// <summary>
		/// Polled every frame too, so changes to enableEdit or enableDelete apply without waiting
		/// for a pointer event.
		/// </summary>
		private void Update()
		{
			Refresh();
		}

		/// <summary>
		/// A button is shown only while hovered and enabled for its action.
		/// </summary>
		private void Refresh()
		{
			Show(edit, enableEdit && _hover);
			Show(delete, enableDelete && _hover);
		}

		private void Show(Button button, bool show)
		{
			// a button on this very object stays active (it holds the hover detection)
			if (button != null && button.gameObject != gameObject && button.gameObject.activeSelf != show)
			{
				button.gameObject.SetActive(show);
			}
		}
	}
}
