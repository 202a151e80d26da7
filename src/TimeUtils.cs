using System;
using UnityEngine;

public class TimeUtils : ITimeUtils {
    /// <summary>
    /// Real time since startup, unaffected by Time.timeScale.
    /// </summary>
    public float RealTimeSinceStartup => Time.realtimeSinceStartup;

    // Seconds since the unix epoch (UTC), as in a JWT "exp"
    public long GetUnixTime() {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
