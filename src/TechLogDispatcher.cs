/*
 * Collects every Unity log message, batches it and turns it into tech logs that are sent or
 * enqueued, and are always reported through OnLogsFlushed. HandleLog may run on any thread, so it
 * only maps the level and hands Log to the main-thread dispatcher, which appends to the shared
 * batch. Repeated critical entries are merged by counting occurrences. Update flushes the batch by
 * age or size once the sender resolves, and OnApplicationQuit sends whatever remains at once.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class TechLogDispatcher : MonoBehaviour
{
    const int _logCacheSize = 10;
    const float _logCacheFlushPeriod = 5f;

    /// <summary>
    /// Starts at zero, so the first age-based flush happens once more than five seconds of game
    /// time have passed.
    /// </summary>
    float _lastLogCacheFlushTime;
    List<ILog> _logs;
    /// <summary>
    /// Keyed by message plus stack trace and cleared on each flush, so duplicates merge only within
    /// one batch.
    /// </summary>
    Dictionary<string, ILog> _criticalLogs;

    IMainThreadDispatcher _mainThreadDispatcher;
    LogFactory _logFactory;
    LazyInject<TechLogFactory> _techLogFactory;
    LazyInject<ILogSender<ITechLog>> _techLogSender;
    bool _techLogSenderAvailable;

    public event Action<List<ITechLog>> OnLogsFlushed;

    [Inject, UsedImplicitly]
    void Init(LogFactory logFactory, LazyInject<TechLogFactory> techLogFactory, LazyInject<ILogSender<ITechLog>> techLogSender, IMainThreadDispatcher mainThreadDispatcher)
    {
        _logFactory = logFactory;
        _techLogFactory = techLogFactory;
        _techLogSender = techLogSender;
        _mainThreadDispatcher = mainThreadDispatcher;
    }

    void Awake()
    {
        Application.logMessageReceivedThreaded += HandleLog;
        _logs = new List<ILog>();
        _criticalLogs = new Dictionary<string, ILog>();
    }

    void Update()
    {
        if (!_techLogSenderAvailable)
        {
            try
            {
                // Until the lazy sender resolves, Update returns on ZenjectException and retries
                // next frame, while logs keep piling up.
                _techLogSenderAvailable = !string.IsNullOrEmpty(_techLogSender.Value.ToString());
            }
            catch (ZenjectException) { return; }
        }

        // Procedure that sends logs using _logCacheSize and _logCacheFlushPeriod
        var logsTobeSent = Time.time - _lastLogCacheFlushTime > _logCacheFlushPeriod || _logs.Count >= _logCacheSize;
        // For example, three logs six seconds after the last flush are sent, as are ten logs one
        // second after it.
        if (logsTobeSent && _logs.Count > 0)
        {
            SendLogs(_logs);
            _logs.Clear();
            _criticalLogs.Clear();
            _lastLogCacheFlushTime = Time.time;
        }
    }

    void HandleLog(string message, string stackTrace, LogType logType)
    {
        var logLevel = LogLevel.INFO;
        // Log types not listed keep the INFO default.
        switch (logType)
        {
            case LogType.Log: logLevel = LogLevel.INFO; break;
            case LogType.Warning: logLevel = LogLevel.WARN; break;
            case LogType.Error: logLevel = LogLevel.ERROR; break;
            case LogType.Assert:
            case LogType.Exception: logLevel = LogLevel.CRITICAL; break;
        }
        _mainThreadDispatcher.Dispatch(() => Log(message, stackTrace, logLevel));
    }

    void Log(string message, string stackTrace, LogLevel logLevel)
    {
        var log = _logFactory.Create(logLevel, message, stackTrace);

        if (logLevel == LogLevel.CRITICAL)
        {
            var key = message + stackTrace;
            // A duplicate only raises the count on the first entry and is not added to the batch
            // again.
            if (_criticalLogs.TryGetValue(key, out var existingLog))
            {
                existingLog.Occurences++;
                return;
            }
            _criticalLogs.Add(key, log);
        }

        _logs.Add(log);
    }

    void SendLogs(List<ILog> logs, bool immediate = false)
    {
        var techLogs = GenerateTechLogs(logs);

        // Outside editor release builds nothing is sent, but listeners still get the batch.
        if (!Application.isEditor && AppVersion.Instance.IsReleaseBuild())
        {
            if (immediate)
                _techLogSender.Value.Send(techLogs);
            else
                _techLogSender.Value.Enqueue(techLogs);
        }

        OnLogsFlushed?.Invoke(techLogs);
    }

    List<ITechLog> GenerateTechLogs(List<ILog> logs)
    {
        // Returns null for an empty batch, and that null reaches OnLogsFlushed.
        if (logs == null || logs.Count == 0) return null;

        var techLogs = new List<ITechLog>();
        for (var i = 0; i < logs.Count; i++)
        {
            var log = logs[i];
            if (log.Occurences > 1)
            {
                // For example, three occurrences of "boom" become "** 3 occurences **  boom" in a
                // new log.
                var message = "** " + log.Occurences + " occurences **  " + log.Message;
                log = _logFactory.Create(log.Level, message, log.StackTrace);
            }

            techLogs.Add(_techLogFactory.Value.Create(log));
        }

        return techLogs;
    }

    public void OnApplicationQuit()
    {
        try
        {
            _logs.Add(_logFactory.Create(LogLevel.INFO, "Scene edit quit!", string.Empty));
            // Sent right away instead of queued, because the application is quitting.
            SendLogs(_logs, true);
            _logs.Clear();
        }
        catch (ZenjectException e)
        {
            Debug.LogWarning("Could not send logs on application quit. The application stopped before DelayedDisplayInstaller has bound the modules. \n" + e.Message);
        }
    }
}
