using UnityEngine;
using Zenject;

using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR.Displayer.Items.Model;

/// <summary>
/// Represents the "free" camera mode! :)
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/Free camera mode")]
public class FreeCameraMode : CameraMode
{
    /// <summary>
    /// Overrides Update with an empty body, so CameraMode's own Update does not run for this mode.
    /// </summary>
    protected override void Update()
    {
    }
}
