using System;
using LORREDOR.Manipulation.Controller;

namespace LORREDOR.Manipulation.Listener
{
    /// <summary>
    /// Describe an manipulator listener, which listen the creation and modification of an manipulator
    /// </summary>
    public interface IManipulatorListener
    {
        /// <summary>
        /// Called when [manipulator controller added] of a manipulator.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controller">The controller.</param>
        void OnAddManipulatorController(Manipulator manipulator, ManipulatorController controller);

        /// <summary>
        /// Called when a [manipulator controller removed] of a manipulator.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controllerIndex">Index of the controller.</param>
        void OnRemoveManipulatorController(Manipulator manipulator, int controllerIndex);

        /// <summary>
        /// Called when a [manipulator controller inserted] of a manipulator.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controller">The controller.</param>
        void OnInsertManipulatorController(Manipulator manipulator, ManipulatorController controller);

        /// <summary>
        /// Called when [manipulator controller cleared].
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        void OnClearManipulatorControllers(Manipulator manipulator);
    }
}
