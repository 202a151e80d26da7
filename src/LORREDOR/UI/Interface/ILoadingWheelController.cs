using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Describes a loading wheel controller: creates loading wheel images in the UI or at a world position
    /// </summary>
    public interface ILoadingWheelController
    {
        GameObject Create(Transform parentUi);

        /// <summary>
        /// Overload placing the wheel at a world position rather than under a UI parent.
        /// </summary>
        GameObject Create(Vector3 worldPosition);
    }
}
