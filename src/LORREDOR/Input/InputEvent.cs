/*
 * Encodes each input event type as device bits in the high byte plus an event code in the low
 * bits.
 */
using UnityEngine;

namespace LORREDOR.Input 
{
    public enum InputEventType 
    {
        None = 0x000000,

        #region Devices

        EKeyboard = 0x0100_0000,
        EMouse = 0x1000_0000,
        /// <summary>
        /// Masking a value isolates its device bits, e.g. KeyDown 0x0100_0001 &amp; 0x7F00_0000
        /// gives 0x0100_0000, which is EKeyboard.
        /// </summary>
        EDeviceMask = 0x7F00_0000,

        #endregion

        #region Keyboard

        KeyDown = 0x0100_0001,
        KeyUp = 0x0100_0002,
        KeyPressed = 0x0100_0003,

        #endregion

        #region Mouse
        MouseButtonDown = 0x1000_0001,
        MouseButtonUp = 0x1000_0002,
        MouseButtonPressed = 0x1000_0003,
        MouseScroll = 0x1000_0004
        #endregion

    };
}
