/*
 * Undoable command that inserts one waypoint into the main animated camera at a fixed index and
 * removes it again on undo. The constructor captures the waypoint data and the camera controller
 * once, so Do and Undo act on that same controller even if the main camera changes later. Do has
 * to run before Undo, because Undo removes whatever waypoint sits at the stored index.
 */
using LORREDOR.Command;
using LORREDOR.Displayer;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class AddCameraWayPointCommand : ICommand
    {
        private const string NAME = "AddCameraWayPoint";

        private readonly int _index;
        private readonly string _wayPointName;
        private readonly Vector3 _position;
        private readonly Vector3 _eulerAngles;
        private readonly float _fov;
        private readonly float _nearClipPlane;

        private readonly AnimatedCameraController _cameraController;

        public AddCameraWayPointCommand(){}

        public AddCameraWayPointCommand(int index, string wayPointName, Vector3 position, Vector3 eulerAngles, float fov, float nearClipPlane)
        {
            _index = index;
            _wayPointName = wayPointName;
            _position = position;
            _eulerAngles = eulerAngles;
            _fov = fov;
            _nearClipPlane = nearClipPlane;
            // The cast yields null when the main camera controller is not an
            // AnimatedCameraController; in that case Do returns false and Undo does nothing.
            _cameraController = CameraController.Main as AnimatedCameraController;
        }

        public string GetName()
        {
            return NAME;
        }

        public bool Do()
        {
            // Unity's boolean conversion treats a destroyed controller the same as a null one.
            if (!_cameraController)
            {
                return false;
            }

            // The Euler angles are converted to a quaternion only here, and the controller's
            // boolean result becomes the command's result.
            return _cameraController.AddAnimWayPoint(_wayPointName, _position, Quaternion.Euler(_eulerAngles), _fov, _nearClipPlane, _index);
        }

        public void Undo()
        {
            if (!_cameraController)
            {
                return;
            }

            // Removal goes by index, not by name, so the waypoint must still sit at _index when
            // undo runs.
            _cameraController.RemoveAnimWaypoint(_index);
        }

        public void OnDiscardFromUndoHistory()
        {
            // nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            // nothing
        }
    }
}
