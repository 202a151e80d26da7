/*
 * Exposes the mouse position, its delta and its UI position, a settable pixel offset and
 * visibility, and picks cursors by name for the scene or the UI.
 */
using UnityEngine;


namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Describes a mouse cursor
    /// </summary>
    public interface IMouseCursor
    {
        Vector3 MousePosition { get; }
        Vector3 MouseDeltaPosition { get; }
        Vector3 MouseUIPosition { get; }
        Vector3 CursorPixelOffset { get; set; }
        bool IsVisible { get; set; }
        void SetCursor(string cursorName);
        void SetUICursor(string cursorName);
    }
}
