using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Describes a popup manager
    /// </summary>
    public interface IPopupController
    {
        /// <summary>
        /// Returns the popup's GameObject; the skin defaults to PopupSkin.Default.
        /// </summary>
        GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default);
    }
}
