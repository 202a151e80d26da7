/*
 * Contract for a focus-driven sleep mode with manual rendering refresh.
 */
using UnityEngine;

public interface IApplicationFocusController
{
    bool EnableSleepWhenFocusLost { get; set; }
    void Refresh();
    void Dispose();
    bool IsInSleepMode { get; }
}
