namespace LORREDOR.Displayer.Modifier.ModularObject
{
    /// <summary>
    /// A controller manager use to inject modification made a controller
    /// </summary>
    public interface IControllerListener
    {
        /// <summary>
        /// Called when the controller has changed.
        /// </summary>
        /// <param name="controller">The controller.</param>
        void OnChanged(Controller controller);
    }
}
