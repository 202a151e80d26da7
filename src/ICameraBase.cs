/*
 * Read-only position, rotation and lens values that camera types expose.
 */
using UnityEngine;

public interface ICameraBase
{
    Vector3 Translate { get; }
    Vector3 Rotate { get; }
    float HFov { get; }
    float NearClipPlane { get; }
}
