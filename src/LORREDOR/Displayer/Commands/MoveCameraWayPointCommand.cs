using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    // Basic 1D SWAP command that does not perform any checks against to loss of stored waypoint
    public class MoveCameraWayPointCommand : ICommand
    {
        private static readonly string m_name = "MoveCameraWayPoint";
        private int m_srcIndex;
        private int m_dstIndex;
        /// <summary>
        /// Resolved once at construction. Do and Undo need the main controller to be an
        /// AnimatedCameraController.
        /// </summary>
        private readonly AnimatedCameraController _cameraController;

        // To implement ICommand
        public MoveCameraWayPointCommand() {}
        public MoveCameraWayPointCommand(int srcIndex, int dstIndex)
        {
            m_srcIndex = srcIndex;
            m_dstIndex = dstIndex;
            _cameraController =
                CameraController.Main as AnimatedCameraController;
        }

        #region ICommand

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            _cameraController.MoveAnimWayPointInList(m_srcIndex, m_dstIndex);

            return true;
        }

        public void Undo()
        {
            // Note: we don't update CurrentlyFocusedAnimWP since it still refers to the right waypoint instance
            // when we move some other waypoint

            // Moving back to higher index
            if (m_dstIndex < m_srcIndex)
            {
                // The undo arithmetic treats the destination index as counting positions before
                // the moved waypoint is taken out. For [A,B,C,D], Do(3,1) gives [A,D,B,C], and
                // Move(1,4) restores [A,B,C,D].
                _cameraController.MoveAnimWayPointInList(m_dstIndex, m_srcIndex + 1);
            }
            // Moving back to lower index
            else if (m_dstIndex > m_srcIndex)
            {
                // For [A,B,C,D], Do(0,3) leaves A at index 2 ([B,C,A,D]), so Move(2,0) restores
                // it. When the indices are equal, nothing is moved.
                _cameraController.MoveAnimWayPointInList(m_dstIndex - 1, m_srcIndex);
            }
        }
        
        #endregion
        
        #region RedoUndoAction
        public void OnDiscardFromUndoHistory()
        {}

        public void OnDiscardFromRedoHistory()
        {}
        #endregion
    }
}
