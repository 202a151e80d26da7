using System;

public static class DateUtils
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // Unix timestamp (seconds) to UTC date; inverse of LORREDOR.Utils.MiscUtils.DateTimeToTimestamp
    public static DateTime TimestampToDateTime(double timestamp)
    {
        // Result has Kind Utc. Negative timestamps give times before the epoch.
        return UnixEpoch.AddSeconds(timestamp);
    }
}
