/*
 * Declares two inspection UIs: a floating popup opened at a screen position for any object, and a
 * panel bound to an InspectableObject that can be refreshed or cleared.
 */
using System;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Behaviours;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Describes a popup inspector manager
    /// </summary>
    public interface IInspectorPopupController
    {
        /// <summary>
        /// The callbacks default to null and modal defaults to false.
        /// </summary>
        ObjectInspector CreateInspectorPopup(Vector2 screenPosition, int width, string title, object objectToInspect, Action onDestroy = null, Action onValidate = null, bool modal = false);

        void DisposeInspectorPopup();

        void CreateInspectorPanel(InspectableObject inspectable);

        void RefreshInspectorPanel();

        void ClearInspectorPanel();
    }
}
