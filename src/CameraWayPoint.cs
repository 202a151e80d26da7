using System;
using UnityEngine;

/// <summary>
/// The public fields are what gets serialized; the properties below are read-only views of them.
/// </summary>
[Serializable]
public class CameraWayPoint : WayPoint, ICameraBase
{
    public string name;
    public float fov;
    public float nearClipPlane;

    /// <summary>
    /// Constructor for CameraWayPoint class, a type of waypoint that stores the position and rotation of the camera and other attributes
    /// </summary>
    /// <param name="name"> name of CameraWayPoint </param>
    /// <param name="position"> position of the CameraWayPoint </param>
    /// <param name="rotation"> rotation of the CameraWayPoint </param>
    /// <param name="fov"> field of view of the camera </param>
    /// <param name="nearClipPlane"> near clip plane of the camera </param>
    public CameraWayPoint(string name, Vector3 position, Quaternion rotation, float fov, float nearClipPlane) : base(position, rotation)
    {
        this.name = name;
        this.fov = fov;
        this.nearClipPlane = nearClipPlane;
    }

    public Vector3 Translate 
    {
        get => position;
    }

    /// <summary>
    /// Derived from the quaternion, so angles come back in degrees from 0 to 360; a -90 set earlier
    /// reads as 270.
    /// </summary>
    public Vector3 Rotate 
    {
        get => rotation.eulerAngles;
    }

    public float HFov 
    {
        get => fov;
    }

    public float NearClipPlane 
    {
        get => nearClipPlane;
    }
}
