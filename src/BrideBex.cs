/*
 * Locates an external display program once, at construction, and launches it with a URL on
 * request. A missing program is logged and leaves the path empty, so OpenUrl returns false; it
 * also returns false if the file has since vanished or the launch throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BrideBex
{
    private string _lorredorDisplayExecutable;

    private BrideBex()
    {
        try
        {
            SetupLorredorDisplayExecutablePath();
        }
        catch (Exception e)
        {
            Logger.LogError(e.Message);
        }
    }

    public bool OpenUrl(string url)
    {
        if (string.IsNullOrEmpty(_lorredorDisplayExecutable) || !File.Exists(_lorredorDisplayExecutable))
        {
            return false;
        }

        try
        {
            // Quotes become %22 so the URL cannot close the quoted argument early: a"b is passed
            // as --url="a%22b", and null as an empty value.
            string safeUrl = (url ?? string.Empty).Replace("\"", "%22");
            Process.Start(_lorredorDisplayExecutable, "--url=\"" + safeUrl + "\"");
            return true;
        }
        catch (Exception exception)
        {
            Logger.LogError("Failed to open url with DDA: " + url + " " + exception.Message);
        }

        return false;
    }

    private void SetupLorredorDisplayExecutablePath()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            _lorredorDisplayExecutable = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Programs/lorredor-display/LORREDOR - Display.exe";
        }
        else
        {
            // Other platforms try the program-files app bundle first, then the one in the user's
            // own Applications folder.
            _lorredorDisplayExecutable = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/LORREDOR - Display.app/Contents/MacOS/LORREDOR - Display";
            if (!File.Exists(_lorredorDisplayExecutable))
            {
                _lorredorDisplayExecutable = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Applications/LORREDOR - Display.app/Contents/MacOS/LORREDOR - Display";
            }
        }

        if (!File.Exists(_lorredorDisplayExecutable))
        {
            // Clearing the path before throwing makes OpenUrl fail on its empty check.
            _lorredorDisplayExecutable = string.Empty;
            throw new Exception("Could not find LORREDOR Display executable");
        }
    }
}
