using LORREDOR.Displayer.Items;
using System;
using UnityEngine.UI;


namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Defines the library behaviour
    /// </summary>
    public interface ILibraryController
    {
        /// <summary>
        /// Refreshes the scene items count.
        /// </summary>
        void RefreshSceneItemsCount();
        void SetInspectable(InspectableObject obj);
        /// <summary>
        /// Associates an item with a label and a click callback; Unbind takes the same item.
        /// </summary>
        void Bind(Item item, string text, Action onClickCallback);

        void Unbind(Item item);

        void RefreshInspector();
		/// <summary>
		/// These take a target object and return a bool, unlike RefreshInspector.
		/// </summary>
		bool ClearInspector(InspectableObject inspectableObject);
		bool SynchronizeInspector(InspectableObject inspectableObject);
        float GetLibraryWidth();
    }
}
