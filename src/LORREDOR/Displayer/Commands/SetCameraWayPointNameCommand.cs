/*
 * Renames a camera way point through the main animated camera controller and puts the old name
 * back on undo. The previous name is read from the way point at construction, not in Do, so it is
 * the name the way point had when the command was created. Do and Undo both go through
 * SetAnimWayPointName and do nothing when no animated controller was found.
 */
namespace LORREDOR.Displayer.Commands
{
    using Command;

    /// <summary>
    /// define a rename camera way point action
    /// </summary>
    public class SetCameraWayPointNameCommand : ICommand
    {
        readonly CameraWayPoint _cameraWayPoint;
        readonly string _cameraWayPointName;
        readonly string _previousCameraWayPointName;
        readonly AnimatedCameraController _cameraController;
        
        public SetCameraWayPointNameCommand()
        {
        }

        public SetCameraWayPointNameCommand(CameraWayPoint cameraWayPoint, string cameraWayPointName)
        {
            _cameraWayPoint = cameraWayPoint;
            _cameraWayPointName = cameraWayPointName;
            // The way point is read here, so its old name is fixed when the command is created.
            _previousCameraWayPointName = cameraWayPoint.name;
            // Null when the main camera controller is not an animated one; Do then returns false.
            _cameraController = CameraController.Main as AnimatedCameraController;
        }
        
        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (!_cameraController)
            {
                return false;
            }

            _cameraController.SetAnimWayPointName(_cameraWayPoint, _cameraWayPointName);
            return true;
        }

        public void Undo()
        {
            if (!_cameraController)
            {
                return;
            }

            _cameraController.SetAnimWayPointName(_cameraWayPoint, _previousCameraWayPointName);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "SetCameraWayPointName";
    }
}
