/*
 * Reads Unity's compute shader support through ISystemInfo, so callers depend on the interface.
 */
using UnityEngine;

public class SystemInfoWrapper : ISystemInfo
{
    public bool SupportsComputeShader
    {
        get { return SystemInfo.supportsComputeShaders; }
    }
}
