/*
 * Decides whether the running app must be updated, using a remote JSON list of version rules
 * fetched through the injected network service and deserialized into UpdateRequiredConfig entries.
 * DaysLeftBeforeUpdateRequired compares each rule's minimal version with the running version and
 * turns the rule's block date into a number of days left. The result is cached after the first
 * successful parse. Init must be run by Zenject injection before DaysLeftBeforeUpdateRequired is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class AppUpdateChecker : IAppUpdateChecker
{
    private INetwork _network;
    private IAppVersion _appVersion;
    private ISerializer _serializer;
    /// <summary>
    /// Set only once the config has fetched and parsed, so a failed fetch or parse is retried on
    /// the next call.
    /// </summary>
    private bool _hasNotifyDaysDurationBeenCalculated;
    /// <summary>
    /// -1 means no notice is due or the config could not be read, and 0 means the block date has
    /// passed.
    /// </summary>
    private int _notifyDaysDuration = -1;

    [Inject]
    [UsedImplicitly]
    private void Init(INetwork network, IAppVersion appVersion, ISerializer serializer)
    {
        _network = network;
        _appVersion = appVersion;
        _serializer = serializer;
    }

    /// <summary>
    /// Returns the installer download address for the macOS or Windows editor or player, and an
    /// empty string for any other platform.
    /// </summary>
    public string GetUpdateUrl(RuntimePlatform plateform)
    {
        if (plateform == RuntimePlatform.OSXEditor || plateform == RuntimePlatform.OSXPlayer)
        {
            return "https://downloads.example/display_mac.pkg";
        }

        if (plateform == RuntimePlatform.WindowsEditor || plateform == RuntimePlatform.WindowsPlayer)
        {
            return "https://downloads.example/display_windows.exe";
        }

        return String.Empty;
    }

    /// <summary>
    /// Yields the smallest days-left value among rules newer than the running version whose notify
    /// window has been reached. Example: a block date of 10/01 read day first, today 7 January, and
    /// a window of 5 give 3 days left; since 3 ≤ 5, 3 is stored unless a smaller value already was.
    /// </summary>
    public int DaysLeftBeforeUpdateRequired()
    {
        if (_hasNotifyDaysDurationBeenCalculated)
        {
            return _notifyDaysDuration;
        }

        string config = GetConfigFileContent();

        if (String.IsNullOrEmpty(config))
        {
            Logger.LogCritical("The required updates config file content is null or empty");
            return -1;
        }

        List<UpdateRequiredConfig> updateRequiredConfigs;

        try
        {
            updateRequiredConfigs = _serializer.DeserializeList<UpdateRequiredConfig>(config);

            if (updateRequiredConfigs == null)
            {
                throw new NullReferenceException("updateRequiredConfigs");
            }
        }
        catch (Exception e)
        {
            Logger.LogCritical("Could not parse the required updates config file content : \n" + config + "\n" + e);
            return -1;
        }

        // Set before the loop, so even a 0 or -1 from this pass is cached for later calls.
        _hasNotifyDaysDurationBeenCalculated = true;

        foreach (UpdateRequiredConfig updateRequiredConfig in updateRequiredConfigs)
        {
            Version minimalRequiredVersion;

            try
            {
                minimalRequiredVersion = Version.Parse(updateRequiredConfig.MinimalRequiredVersion);
            }
            catch (Exception e)
            {
                Logger.LogCritical("Failed to parse minimal required version \"" + updateRequiredConfig.MinimalRequiredVersion +
                                   "\" in the required updates config file content\n" +
                                   e);
                continue;
            }

            if (!(minimalRequiredVersion <= _appVersion.Version))
            {
                DateTime blockDisplayDate;

                try
                {
                    // The French culture reads numeric dates day first.
                    blockDisplayDate = DateTime.Parse(updateRequiredConfig.BlockDisplayDate, CultureInfo.CreateSpecificCulture("fr-FR"));
                }
                catch (Exception e)
                {
                    Logger.LogCritical("Could not parse the date \"" + updateRequiredConfig.BlockDisplayDate + "\" in the config file\n" + e);
                    continue;
                }

                // A passed block date ends the scan, since no later rule can go below 0.
                if (blockDisplayDate <= DateTime.UtcNow)
                {
                    _notifyDaysDuration = 0;
                    return _notifyDaysDuration;
                }

                // Counts whole days from today's UTC midnight, and .Days drops any partial day.
                int daysLeftBeforeUpdateRequired = (blockDisplayDate - DateTime.UtcNow.Date).Days;

                if (daysLeftBeforeUpdateRequired <= updateRequiredConfig.NotifyDaysDuration)
                {
                    if (_notifyDaysDuration == -1 || _notifyDaysDuration > daysLeftBeforeUpdateRequired)
                    {
                        _notifyDaysDuration = daysLeftBeforeUpdateRequired;
                    }
                }
            }
        }

        return _notifyDaysDuration;
    }

    private string GetConfigFileContent()
    {
        // When an environment variable is set, it replaces the default download host.
        var url = (Environment.GetEnvironmentVariable("LORREDOR_DOWNLOADS_URL") ?? "https://downloads.example") + "/display3d/configFile.json";
        var httpResponse = _network.SendRequest(url, MethodType.GET);
        return httpResponse.Text;
    }
}
