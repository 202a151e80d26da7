/*
 * Shows a slider, while its toggle is on, that sets the main camera's horizontal field of view by
 * mapping the slider's 0..1 range linearly onto 1..179 degrees, and maps the camera's value back
 * onto the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI {
	public class CameraFov : MonoBehaviour {
		public ToggleName toggle;

		private const float minFovH = 1f;
		private const float maxFovH = 179f;

		private Slider _slider;

		private void Awake() {
			_slider = GetComponent<Slider>();
			gameObject.SetActive(false);
			// The slider stays hidden until its toggle changes; FOV change notifications are
			// subscribed only while it is shown.
			UIMainController.Instance.OnToggleChanged += (name, state) => {
				if(name == toggle) {
					gameObject.SetActive(state);
					if(state) UIMainController.OnFovChanged += OnFovChanged;
					else UIMainController.OnFovChanged -= OnFovChanged;
				}

				_slider.onValueChanged.AddListener(
					(x) => { CameraController.Main.HorizontalFov = Mathf.Lerp(minFovH, maxFovH, x); });
			};
		}

		private void OnFovChanged() {
			// This is the inverse of the Lerp below: 91 degrees gives (91 - 1) / 178 ≈ 0.506.
			_slider.value = (CameraController.Main.HorizontalFov - minFovH) / 178f;
		}

		private void OnEnable() {
			if(CameraController.Main == null) return;
			UIMainController.LocalizeAllTextFields(gameObject);
			_slider.value = (CameraController.Main.HorizontalFov - minFovH) / (maxFovH - minFovH);
		}
	}
}
