/*
 * Runs once after startup to look for crash reports on disk. On Windows these are subfolders of a
 * local application data install folder, and elsewhere they are .crash files in the macOS
 * DiagnosticReports folder. Each readable report becomes a critical log and then a tech log, and
 * all of them are sent in one async batch. On success, the callback deletes the sent entries and
 * shows a localized notification. Entries that are too old or can't be read are deleted right
 * away, and the paths waiting for deletion are kept in m_crashDirsToClean between the scan and the
 * callback.
 */
using System;
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class CrashDumpCheck : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Holds the paths whose reports were queued for sending; they are deleted only from the send
    /// callback after a successful send.
    /// </summary>
    List<string> m_crashDirsToClean = new List<string>();
    private bool checkDone = false;
    /// <summary>
    /// Entries created on an earlier day are deleted without being reported; both sides use .Date,
    /// so the time of day is ignored.
    /// </summary>
    private DateTime m_featureLaunchDate = new DateTime(2017, 10, 23); // Year, Month, Day
    private bool m_localesAvailable;

    private ILocalizer _localizer;
    private LogFactory _logFactory;
    /// <summary>
    /// LazyInject resolves on its first Value access, which happens here only when there are
    /// reports to send.
    /// </summary>
    private LazyInject<TechLogFactory> _techLogFactory;
    private LazyInject<ILogSender<ITechLog>> _techLogSender;

    /// <summary>
    /// Zenject injection; _localizer must be set here before Start subscribes to it.
    /// </summary>
    [Inject, UsedImplicitly]
    private void Init(ILocalizer localizer, LogFactory logFactory, LazyInject<TechLogFactory> techLogFactory, LazyInject<ILogSender<ITechLog>> techLogSender)
    {
        _localizer = localizer;
        _logFactory = logFactory;
        _techLogFactory = techLogFactory;
        _techLogSender = techLogSender;
    }

    private void Start()
    {
        _localizer.AddLocalizedTextsAvailableListener(OnLocalesAvailable);
    }

    /// <summary>
    /// Waits until the services manager exists and localized texts are available; checkDone and
    /// disabling the component make the scan run only once.
    /// </summary>
    void Update()
    {
        if (ServicesManager.GetInstance() == null || !m_localesAvailable || checkDone)
            return;
        checkDone = true;
        Check();
        enabled = false;
    }

    private void OnLocalesAvailable()
    {
        m_localesAvailable = true;
    }

    // We check for crash dump existence. If it does exist we send a report for each of them
    // And clean up the associated dir.
    bool CheckWindows()
    {
        bool reportSent = false;
        // Builds <LocalApplicationData>/Programs/lorredor-display-3d/resources/build/unity, where
        // each crash is expected as a subfolder.
        string lPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs");
        lPath = System.IO.Path.Combine(lPath, "lorredor-display-3d");
        lPath = System.IO.Path.Combine(lPath, "resources");
        lPath = System.IO.Path.Combine(lPath, "build");
        lPath = System.IO.Path.Combine(lPath, "unity");
        string[] lDirsInPath = new string[0];

        // A missing folder is logged and leaves the array empty, so nothing is reported.
        try
        {
            lDirsInPath = System.IO.Directory.GetDirectories(lPath);
        }
        catch (Exception e)
        {
            Logger.LogError("Crash directory not found on Windows " + e.Message);
        }

        if (lDirsInPath.Length > 1) // There's always the logs directory inside unity anyway, so more than 1 directory means a crash occurred
        {
            // List containing the logs from crash reports
            List<ILog> lLogsFromCrashReports = new List<ILog>();

            foreach (string lCrashReportDir in lDirsInPath)
            {
                // Skips folders ending with _Data or MonoBleedingEdge, and any folder named logs
                // in any letter case.
                if (!lCrashReportDir.EndsWith("_Data") && !lCrashReportDir.EndsWith("MonoBleedingEdge") && !System.IO.Path.GetFileName(lCrashReportDir).Equals("logs", StringComparison.OrdinalIgnoreCase))
                {
                    if (System.IO.Directory.GetCreationTime(lCrashReportDir).Date < m_featureLaunchDate.Date)
                    {
                        // Delete crash dump dirs created before the feature was developed
                        System.IO.Directory.Delete(lCrashReportDir, true);
                    }
                    else
                    {
                        // Only the top level of the crash folder is searched; without
                        // output_log.txt, the current player log is sent in its place.
                        string[] files = System.IO.Directory.GetFiles(lCrashReportDir, "output_log.txt");
                        if (files.Length == 0)
                        {
                            Logger.LogWarning("A crash was found, but no \"output_log.txt\" was found in " + lCrashReportDir + ". Sending player log instead");
                            files = new string[] { Logger.LogFilePath() };
                        }

                        // Create Log from report file
                        ILog log = CreateLogFromFile(files[0], System.IO.Path.GetFileNameWithoutExtension(lCrashReportDir));
                        // The folder name serves as the crash name in the log title; an unreadable
                        // report has its folder removed at once instead of being queued, so it is
                        // not retried.
                        if (log != null)
                        {
                            lLogsFromCrashReports.Add(log);
                            m_crashDirsToClean.Add(lCrashReportDir);
                        }
                        else
                        {
                            // No good!
                            System.IO.Directory.Delete(lCrashReportDir, true);
                        }
                    }
                }
            }

            if (lLogsFromCrashReports.Count > 0)
            {
                // All reports go out in one batch; if the send fails nothing is deleted, so the
                // same entries are found again on a later run.
                _techLogSender.Value.SendAsync(GenerateTechLogs(lLogsFromCrashReports), (success) =>
                {
                    if (success)
                    {
                        DeleteSentReports();
                        DisplayCrashNotification();
                    }
                });
            }
        }

        return reportSent;
    }

    // We check for crash files existence. if they do exist we send a report for each of them
    // And clean up the associated files.
    bool CheckMac()
    {
        bool reportSent = false;
        // Reports are read from Library/Logs/DiagnosticReports under the Personal folder.
        string lPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        lPath = System.IO.Path.Combine(lPath, "Library");
        lPath = System.IO.Path.Combine(lPath, "Logs");
        lPath = System.IO.Path.Combine(lPath, "DiagnosticReports");
        string[] lFilesInPath = new string[0];

        try
        {
            // Crash file name : DATE_MACHINENAME__Display3D___DATE_TIME.crash
            // We only get filenames that contain "Display3D_"
            lFilesInPath = System.IO.Directory.GetFiles(lPath, "*Display3D_*.crash");
        }
        catch (Exception e)
        {
            Logger.LogError("Crash directory not found on MacOS " + e.Message + "\n" + e.StackTrace);
        }

        // Reached when nothing matched or the folder could not be read.
        if (lFilesInPath.Length == 0)
        {
            return false;
        }

        List<ILog> lLogsFromCrashReports = new List<ILog>();
        foreach (string lCrashReportPath in lFilesInPath)
        {
            // Same age rule as on Windows, but here each entry is a single .crash file rather than
            // a folder.
            if (System.IO.File.GetCreationTime(lCrashReportPath).Date < m_featureLaunchDate.Date)
            {
                // Delete crash dump files created before the feature was developed
                System.IO.File.Delete(lCrashReportPath);
            }
            else
            {
                // Create Log from report file
                ILog log = CreateLogFromFile(lCrashReportPath, System.IO.Path.GetFileNameWithoutExtension(lCrashReportPath));
                if (log != null)
                {
                    lLogsFromCrashReports.Add(log);
                    m_crashDirsToClean.Add(lCrashReportPath);
                }
                else
                {
                    // No good!
                    System.IO.File.Delete(lCrashReportPath);
                }
            }
        }

        if (lLogsFromCrashReports.Count > 0)
        {
            _techLogSender.Value.SendAsync(GenerateTechLogs(lLogsFromCrashReports), (success) =>
            {
                if (success)
                {
                    DeleteSentReports();
                    DisplayCrashNotification();
                }
            });
        }

        return reportSent;
    }

    /// <summary>
    /// Reads the whole file as text and wraps it in a CRITICAL log titled "Crash report
    /// &lt;crashName&gt;"; any read or creation error is logged and yields null, which callers take
    /// as a signal to delete the entry.
    /// </summary>
    private ILog CreateLogFromFile(string fileFullPath, string crashName)
    {
        ILog log = null;
        try
        {
            string fileContent = System.IO.File.ReadAllText(fileFullPath);
            log = _logFactory.Create(LogLevel.CRITICAL, "Crash report " + crashName, fileContent);
        }
        catch (Exception e)
        {
            Logger.LogError("A crash report was found, but \"output_log.txt\" could not be read in " + crashName + ". It will be deleted.\nERROR: " + e.Message);
        }

        return log;
    }

    /// <summary>
    /// Windows player and editor use the folder scan, and every other platform takes the file scan.
    /// An exception from either, such as a failed delete, is logged and ends the scan before
    /// anything is sent.
    /// </summary>
    void Check()
    {
        bool reportsSent = false;
        try
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                reportsSent = CheckWindows();
            }
            else
            {
                reportsSent = CheckMac();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Checking for crash dump failed!\n" + e.Message);
        }

        if (reportsSent)
        {
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.appCrashed", 5), NotificationSkin.Basic);
        }
    }

    private void DisplayCrashNotification()
    {
        NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.appCrashed", 5), NotificationSkin.Basic);
    }

    /// <summary>
    /// Must branch the same way as Check, because entries in m_crashDirsToClean are folders on
    /// Windows and files elsewhere; each failed delete is logged and the loop goes on with the
    /// rest.
    /// </summary>
    private void DeleteSentReports()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            foreach (string lCrashReportPath in m_crashDirsToClean)
            {
                try
                {
                    System.IO.Directory.Delete(lCrashReportPath, true);
                }
                catch (Exception e)
                {
                    Logger.LogError("Directory " + lCrashReportPath + " could not be deleted\n" + e.Message);
                }
            }
        }
        else
        {
            foreach (string lCrashReportPath in m_crashDirsToClean)
            {
                try
                {
                    System.IO.File.Delete(lCrashReportPath);
                }
                catch (Exception e)
                {
                    Logger.LogError("File " + lCrashReportPath + " could not be deleted\n" + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Converts each log through the tech log factory, keeping their order; returns null for null
    /// or empty input, which callers avoid by sending only when Count &gt; 0.
    /// </summary>
    private List<ITechLog> GenerateTechLogs(List<ILog> logs)
    {
        if (logs == null || logs.Count == 0)
            return null;
        var applicationLogs = new List<ITechLog>();

        foreach (var log in logs)
        {
            var techLog = _techLogFactory.Value.Create(log);
            applicationLogs.Add(techLog);
        }

        return applicationLogs;
    }
}
