/*
 * One row in the camera waypoint list. It shows a waypoint's name and marks the row when that
 * waypoint is the controller's selected one. Rename and remove clicks become commands, and a
 * select call sends the camera to the waypoint. Awake must run before CamWayPoint is set, because
 * the setter reads the cached camera controller.
 */
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.Displayer.Commands;

namespace LORREDOR.UI {
	public class CameraViewController : MonoBehaviour {
		private CameraWayPoint _camWayPoint;
		private GuidelineCameraController _cameraController;

		public CameraWayPoint CamWayPoint {
			get => _camWayPoint;
			set {
				_camWayPoint = value;
				labelName.text = _camWayPoint.name;
				// Updates the current-marker immediately instead of waiting for the next selection
				// event.
				ToggleCurrent(_cameraController.Selected);
			}
		}

		public Image current;

		public Text labelName;
		public InputField labelInput;

		public Button rename;
		public Button remove;

		private void Awake() {
			_cameraController = (GuidelineCameraController) CameraController.Main;
			_cameraController.OnSelected += ToggleCurrent;
		}

		private void Start() {
			labelInput.gameObject.SetActive(false);
			// Ending the edit hides the field and issues a rename command with the typed text.
			// labelName is not changed here.
			labelInput.onEndEdit.AddListener((x) => {
				labelInput.gameObject.SetActive(false);
				CommandManager.GetInstance().SetCommand<SetCameraWayPointNameCommand>(new object[] {
					CamWayPoint, labelInput.text
				});
			});

			rename.onClick.AddListener(() => {
				ActivityLogger.Instance.Log("cameraModal_button_editCameraButton", true);
				labelInput.gameObject.SetActive(true);
				labelInput.Select();
				labelInput.text = labelName.text;
			});

			remove.onClick.AddListener(() => {
				ActivityLogger.Instance.Log("cameraModal_button_removeCameraButton", true);
				CommandManager.GetInstance().SetCommand<RemoveCameraWayPointCommand>(new object[] {CamWayPoint});
				Destroy(gameObject);
			});
			
			// Lays out the parent list again once this row exists.
			transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();
		}

		private void OnDestroy() {
			_cameraController.OnSelected -= ToggleCurrent;
			// The parent can be null during hierarchy teardown, so the relayout is skipped then.
			if(transform.parent != null) transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();
		}

		public void Select() {
			ActivityLogger.Instance.Log("cameraModal_button_cameraButton", true);
			// Animated playback is switched off before this waypoint becomes selected and the
			// camera moves to its pose, FOV and near plane, with 1 as the last argument.
			_cameraController.AnimCameraEnabled = false;
			_cameraController.Selected = CamWayPoint;
			_cameraController.TransitionTo(CamWayPoint.position, CamWayPoint.rotation,
				CamWayPoint.fov, CamWayPoint.nearClipPlane, 1f);
		}

		private void ToggleCurrent(CameraWayPoint c) {
			current.gameObject.SetActive(c == CamWayPoint);
		}
	}
}
