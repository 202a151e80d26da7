/*
 * Sends messages to the Unity console, prefixing each with a severity tag and a UTC time stamp,
 * and filters optional messages by category bits. Each of the Log, LogWarning, LogError and
 * LogCritical families has an ungated overload and two gated ones. The gated overloads test the
 * shared ENABLED_DEBUG_MASK and then delegate to the ungated overload. EnableDebug and
 * DisableDebug change that mask at run time, so which messages print depends on the order of those
 * calls. LogFilePath reports where the player log is expected on Windows and on other platforms.
 */
using System;
using System.IO;
using UnityEngine;

public class Logger
{
    /// <summary>
    /// GetLogTypeAndTime prints member names as they are, so renaming a member changes the tag
    /// text; for example, WAR yields "[WAR] ".
    /// </summary>
    enum Logtype
    {
        LOG,
        WAR,
        ERR,
        CRI
    }

    /// <summary>
    /// Each primary member owns one bit, and the later names are aliases that reuse those bits, so
    /// toggling an alias such as Item also toggles SCENE and every other name on that bit.
    /// </summary>
    [Flags]
    public enum DebugMask
    {
        NONE = 0,
        DEFAULT = (1 << 0),
        NETWORK = (1 << 1),
        SCENE = (1 << 2),
        ASSET = (1 << 3),
        SERVICES = (1 << 4),
        SCREENSHOTER = (1 << 5),
        GUIDELINE3D = (1 << 6),
        GRAPHICS = (1 << 7),
        COMMAND = (1 << 8),
        MANIP = (1 << 9),
        GUI = (1 << 10),
        SNAP = (1 << 11),
        INPUT = (1 << 12),
        BENCHMARK = (1 << 13),
        COLLISION = (1 << 15),
        DYNAMIC_LOAD = (1 << 16),
        LOADING = (1 << 17),
        CACHE = (1 << 18),
        HEADERS = (1 << 19),
        ACTIVITY = (1 << 20),
        Localization = (1 << 21),
        // names used by callers
        GENERAL = DEFAULT,
        /// <summary>
        /// All sets every bit, so while it is enabled any nonzero mask passes the gate; NONE never
        /// passes.
        /// </summary>
        All = ~0,
        Network = NETWORK,
        Scene = SCENE,
        Item = SCENE,
        MANIPS = MANIP,
        SNAPPING = SNAP,
        LORREDOR = COMMAND,
        Rendering = GRAPHICS,
        Initialization = COLLISION,
        Performances = BENCHMARK,
        Profiling = BENCHMARK,
        GuidelineInit = GUIDELINE3D,
        SceneLoading = GUIDELINE3D,
        GuidelineLoading = LOADING,
        Fetching = LOADING,
        ItemDebug = DYNAMIC_LOAD
    };

    /// <summary>
    /// Every gated overload reads this shared mutable value, and it starts with four categories on,
    /// so DEFAULT, SCREENSHOTER, GUIDELINE3D and DYNAMIC_LOAD messages, with their aliases, print
    /// without any EnableDebug call.
    /// </summary>
    public static DebugMask ENABLED_DEBUG_MASK = DebugMask.DEFAULT
                                                 | DebugMask.SCREENSHOTER
                                                 | DebugMask.GUIDELINE3D
                                                 | DebugMask.DYNAMIC_LOAD;

    /// <summary>
    /// When false, messages carry neither the severity tag nor the time, because GetLogTypeAndTime
    /// supplies both.
    /// </summary>
    static bool _useTimeStamps = true;

    static Logger()
    {
        // Hacky way to guarantee that the timezone print is only called once
        // at first load, instead of needing to do a null check every other time
        Log("User local time is " + GetTimeStamp(false));
    }

    public static void EnableDebug(DebugMask mask)
    {
        // Adds bits without clearing any, so enabling NETWORK on top of the default set leaves the
        // four default bits on.
        ENABLED_DEBUG_MASK = ENABLED_DEBUG_MASK | mask;
    }

    public static void DisableDebug(DebugMask mask)
    {
        // Clears only the given bits, and disabling a bit that is already off changes nothing.
        ENABLED_DEBUG_MASK = ENABLED_DEBUG_MASK & ~mask;
    }

    public static bool IsDebugEnabledFor(DebugMask mask)
    {
        // Returns true when any bit overlaps, not only when all do: asking for SCENE | NETWORK
        // with only SCENE on returns true.
        return (ENABLED_DEBUG_MASK & mask) != 0;
    }

    public static void Log(string msg, UnityEngine.Object context = null)
    {
        // The prefix is built at call time, so the stamp records the moment of logging.
        Debug.Log(GetLogTypeAndTime(Logtype.LOG) + msg, context);
    }

    public static void Log(string msg, UnityEngine.Object context, DebugMask mask)
    {
        // Uses the same overlap test as IsDebugEnabledFor, so a mask of NONE is always filtered
        // out.
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            Log(msg, context);
        }
    }

    public static void Log(string msg, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            Log(msg);
        }
    }

    public static void LogWarning(string msg, UnityEngine.Object context = null)
    {
        Debug.LogWarning(GetLogTypeAndTime(Logtype.WAR) + msg, context);
    }

    public static void LogWarning(string msg, UnityEngine.Object context, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogWarning(msg, context);
        }
    }

    public static void LogWarning(string msg, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogWarning(msg);
        }
    }

    public static void LogError(string msg, UnityEngine.Object context = null)
    {
        Debug.LogError(GetLogTypeAndTime(Logtype.ERR) + msg, context);
    }

    public static void LogError(string msg, UnityEngine.Object context, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogError(msg, context);
        }
    }

    public static void LogError(string msg, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogError(msg);
        }
    }

    public static void LogCritical(string msg, UnityEngine.Object context = null)
    {
        // Wraps the message in a new Exception that is never thrown and sends it through
        // LogException, so it shows in the console as an exception entry rather than a plain
        // error.
        Debug.LogException(new Exception(GetLogTypeAndTime(Logtype.CRI) + msg), context);
    }

    public static void LogCritical(string msg, UnityEngine.Object context, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogCritical(msg, context);
        }
    }

    public static void LogCritical(string msg, DebugMask mask)
    {
        if ((mask & ENABLED_DEBUG_MASK) != 0)
        {
            LogCritical(msg);
        }
    }

    public static string LogFilePath()
    {
        // Only the Windows player and the Windows editor use the install-folder log; every other
        // platform takes the second path.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return Path.Combine(
                Path.Combine(
                    Path.Combine(
                        Path.Combine(
                            Path.Combine(
                                Path.Combine(
                                    Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                                        "Programs"), 
                                    "lorredor-display-3d"), 
                                "resources"), 
                            "build"), 
                        "unity"), 
                    "Display3D_Data"), 
                "output_log.txt");
        }
        // On other platforms the path is built under the user's Personal folder, in
        // Library/Logs/Unity.
        return Path.Combine(
            Path.Combine(
                Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.Personal), 
                        "Library"), 
                    "Logs"), 
                "Unity"), 
            "Player.log");
    }

    static string GetLogTypeAndTime(Logtype logtype, bool utc = true)
    {
        if (!_useTimeStamps)
        {
            return "";
        }
        // Enum ToString gives the member name, producing a prefix such as "[ERR] [[time]] ".
        return "[" + logtype + "] " +
               GetLogTime(utc);
    }

    public static string GetLogTime(bool utc = true)
    {
        string time = GetTimeStamp(utc);
        // Double brackets set the time apart from the single-bracket severity tag.
        return "[[" + time + "]] ";
    }

    static string GetTimeStamp(bool utc)
    {
        string format = "G";
        // "G" is the culture-dependent general format, a short date plus a long time; the static
        // constructor passes false to get local time, while the logging methods use the UTC
        // default.
        return utc? DateTime.UtcNow.ToString(format) : DateTime.Now.ToString(format);
    }
}
