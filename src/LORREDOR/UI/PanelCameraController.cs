/*
 * Lists the camera controller's animation waypoints as rows cloned from a template, rebuilding the
 * whole list on each change event. It also offers play, stop and add-camera actions. New cameras
 * are requested through the command manager rather than added to the controller directly.
 */
using UnityEngine;
using LORREDOR.Displayer.Commands;
using JetBrains.Annotations;

namespace LORREDOR.UI {
	public class PanelCameraController : MonoBehaviour {

		public CameraViewController template;
		public Transform listContent;

		private GuidelineCameraController _cameraController;
		private LORREDORWindowVerticalContent _verticalContent;

		private void Awake() {
			_cameraController = (GuidelineCameraController) CameraController.Main;
			_cameraController.OnChange += Refresh;
			_verticalContent = listContent.GetComponent<LORREDORWindowVerticalContent>();
		}

		private void Start() { Refresh(); }

		private void Refresh() {
			var animWaypoints = _cameraController.GetAnimWaypoints();
			// Unity's Destroy takes effect at the end of the frame, so removing rows inside this
			// index loop does not shift the remaining children.
			for(int i = 0; i < listContent.childCount; i++) {
				Destroy(listContent.GetChild(i).gameObject);
			}

			foreach(var wp in animWaypoints) {
				var g = Instantiate(template, listContent);
				g.transform.position = listContent.position;
				// Activating the row first means its Awake, which caches the controller read by
				// the CamWayPoint setter, has run before the waypoint is assigned.
				g.gameObject.SetActive(true);
				g.CamWayPoint = wp;
			}

			_verticalContent.Refresh();
		}

		private void OnDestroy() { _cameraController.OnChange -= Refresh; }

		public void Play() {
			if(!_cameraController.AnimCameraEnabled) _cameraController.AnimCameraEnabled = true;
		}

		public void Stop() {
			if(_cameraController.AnimCameraEnabled) _cameraController.AnimCameraEnabled = false;
		}

		[UsedImplicitly]
		public void AddCamera() {
			// Refuses a camera whose position, rotation, FOV and near plane match an existing
			// waypoint, and shows a warning naming that waypoint.
			if(_cameraController.FindWaypoint(_cameraController.transform.position,
				_cameraController.transform.rotation,
				_cameraController.HorizontalFov,
				_cameraController.Camera.nearClipPlane, out string nameDuplicate)) {
				Debug.LogWarning($"Will not add camera, it's a duplicate of {nameDuplicate}");
				var notificationText = $"{Localizer.GetInstance().Localize("guideline.3d.warning.duplicateCamera")}" +
				                       $": {nameDuplicate}";
				NotificationFactory.NotificationController.DisplayNotification(
					new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Warning, notificationText));
				return;
			}

			var index = _cameraController.GetAnimWaypoints().Count;
			// The new waypoint is inserted right after the selected one. For example, a selection
			// at index 2 gives index 3 and the name "Camera_3". With nothing selected, it goes at
			// the end.
			if(_cameraController.Selected != null) index = _cameraController.GetAnimWayPointIndex(_cameraController.Selected) + 1;
			CommandManager.GetInstance().SetCommand<AddCameraWayPointCommand>(new object[] {
				index,
				$"Camera_{index}",
				_cameraController.transform.position,
				_cameraController.transform.rotation.eulerAngles,
				_cameraController.HorizontalFov,
				_cameraController.Camera.nearClipPlane
			});
			
		}
	}
}
