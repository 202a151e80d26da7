namespace LORREDOR.Manipulation.Controller 
{
    /// <summary>
    /// Describe a listener of manipulator controller
    /// </summary>
    public interface IManipulatorControllerListener 
    {
        /// <summary>
        /// Called when a controller of a manipulator has changed.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controller">The controller.</param>
        void OnChange(Manipulator manipulator, ManipulatorController controller);
    }
}
