/*
 * Removes a way point from the main camera controller's animation path and puts it back in the
 * same place on undo. The constructor keeps the main camera controller only if it is an animated
 * controller, and records the way point's index at that moment. Do removes the way point by that
 * index. Undo re-adds the stored way point's name, position, rotation, field of view and near clip
 * plane at the same index.
 */
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// define a remove camera way point action
    /// </summary>
    public class RemoveCameraWayPointCommand : ICommand
    {
        const string NAME = "RemoveCameraWayPoint";
        
        readonly int _removedCameraWayPointIndex;
        readonly AnimatedCameraController _cameraController;
        readonly CameraWayPoint _removedCameraWayPoint;
        
        public RemoveCameraWayPointCommand()
        {
        }
        
        /// <summary>
        /// The index is looked up only once, here, so Do and Undo depend on the path order staying
        /// the same between creation and execution.
        /// </summary>
        public RemoveCameraWayPointCommand(CameraWayPoint wayPoint)
        {
            _removedCameraWayPoint = wayPoint;
            _cameraController = CameraController.Main as AnimatedCameraController;
            if (_cameraController != null)
            {
                _removedCameraWayPointIndex = _cameraController.GetAnimWayPointIndex(_removedCameraWayPoint);
            }
        }
        
        public string GetName()
        {
            return NAME;
        }
        
        public bool Do()
        {
            // Returns false without removing anything when the controller check fails, as when no
            // animated camera controller was found at construction.
            if (!_cameraController)
            {
                return false;
            }

            return _cameraController.RemoveAnimWaypoint(_removedCameraWayPointIndex);
        }

        public void Undo()
        {
            if (!_cameraController)
            {
                return;
            }

            // Reinserting at the saved index keeps the neighbouring way points in their earlier
            // order.
            _cameraController.AddAnimWayPoint(
                _removedCameraWayPoint.name,
                _removedCameraWayPoint.position,
                _removedCameraWayPoint.rotation, 
                _removedCameraWayPoint.fov,
                _removedCameraWayPoint.nearClipPlane,
                _removedCameraWayPointIndex);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }
    }
}
