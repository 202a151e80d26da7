/*
 * Slider shown only while its toggle is on. Its value is written directly to the main camera's
 * near clip plane and read back from it whenever the slider becomes enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI {
	public class NearbyObjects : MonoBehaviour {
		public ToggleName toggle;
		private Slider _slider;

		private void Awake() {
			_slider = GetComponent<Slider>();
			gameObject.SetActive(false);
			UIMainController.Instance.OnToggleChanged += (name, state) => {
				if(name == toggle) gameObject.SetActive(state);
			};

			_slider.onValueChanged.AddListener(
				(x) => { CameraController.Main.Camera.nearClipPlane = x; });
		}

		private void OnEnable() {
			if(CameraController.Main == null) return;
			UIMainController.LocalizeAllTextFields(gameObject);
			_slider.value = CameraController.Main.Camera.nearClipPlane;
		}
	}
}
