using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// LogSender is a MonoBehaviour that provides generic implementations for serializing log data and for sending log posts to the correct URI with additional headers over the network.
/// </summary>
public abstract class LogSender<T> : MonoBehaviour, ILogSender<T>
{
    private readonly List<T> _newLogs = new List<T>();
    private readonly List<T> _logsToRetry = new List<T>();

    /// <summary>
    /// This caps only the retried logs that ride along. New logs are always sent in full, so one
    /// request can hold more than 50.
    /// </summary>
    private const int MAX_RETRY_LOGS_PER_REQUEST = 50;
    private int _totalDiscardedLogs;
    private bool _sending;

    protected string ElementId { get; private set; }

    protected INetwork _network;
    protected API _api;

    /// <summary>
    /// Called by Zenject on injection; ElementId is read once here.
    /// </summary>
    [Inject] protected void Init(INetwork network, API api, ISessionInfo sessionInfo)
    {
        _network = network;
        _api = api;
        ElementId = sessionInfo.ElementId;
    }

    public bool Send(List<T> logs)
    {
        if (logs == null || logs.Count == 0)
        {
            return false;
        }

        var success = false;
        try
        {
            // Blocking send. A thrown exception is logged and reported as false.
            success = _network.SendRequest(BuildRequestURI(), MethodType.POST, FillRequestPost(logs), GetAdditionalHeaders()).StatusDone;
        }
        catch (Exception e)
        {
            Logger.LogError("Could not send " + logs.Count + " logs!\n" + e);
        }

        return success;
    }

    public void SendAsync(List<T> logs, Action<bool> onDone)
    {
        if (logs == null || logs.Count == 0)
        {
            onDone?.Invoke(false);
            return;
        }

        try
        {
            _network.SendRequestAsync(BuildRequestURI(), (r) =>
            {
                onDone?.Invoke(r.StatusDone);
            }, Priority.MEDIUM, MethodType.POST, FillRequestPost(logs), overrideRequestTimeoutMs: -1, additionalHeaders: GetAdditionalHeaders());
        }
        catch (Exception e)
        {
            Logger.LogError("Could not send " + logs.Count + " logs!\n" + e);
            onDone?.Invoke(false);
        }
    }

    protected abstract string BuildRequestURI();

    protected abstract byte[] FillRequestPost(List<T> logs);

    protected abstract IHttpHeaders GetAdditionalHeaders();

    public void Enqueue(List<T> logs)
    {
        if (logs == null || logs.Count == 0)
        {
            return;
        }
        // Elements are copied in, so the caller may reuse its list.
        _newLogs.AddRange(logs);
    }

    /// <summary>
    /// Called by Unity after Update methods, send enqueued logs on network.
    /// Note: Order of method execution between scripts is decided by Unity's script execution order!
    /// </summary>
    private void LateUpdate()
    {
        // currently sending process not finished yet? Just wait! no network overload please
        if (_sending)
        {
            // Only one request is in flight at a time. Logs enqueued meanwhile wait in _newLogs.
            return;
        }

        // Retried logs are added before new ones, which keeps the send order chronological.
        var logsToSend = new List<T>();

        // retry to send previously failed logs if there are any
        if (_logsToRetry.Count > 0)
        {
            // we have _newLogs.Count new logs, so we may send _newLogs.Count + _logsToRetry.Count logs within this request. 
            // MAX_RETRY_LOGS_PER_REQUEST is the maximum amount we want to send in one request, so calculate # of retries for this request respectively:
            var retries = _newLogs.Count + _logsToRetry.Count - MAX_RETRY_LOGS_PER_REQUEST;
            // Example: 30 new and 40 to retry give 20, so GetRange drops the 20 oldest retries and
            // 20 + 30 = 50 go out. With 60 new and 10 to retry, all 10 are dropped and 60 go out.
            if (retries <= 0)
            {
                // we can send them without removing old logs
                logsToSend.AddRange(_logsToRetry);
            }
            else if (retries < _logsToRetry.Count) // retry the number of retries that is less than req limit
            {
                // we must remove some logs to fit the requests data size limitation.
                // so just send the last x logs first. (older ones will be send in request below)
                logsToSend.AddRange(_logsToRetry.GetRange(retries, _logsToRetry.Count - retries));

                // inform about loosing some logs
                _totalDiscardedLogs += retries;
                Logger.LogWarning($"Failed to send {_logsToRetry.Count} logs. Will retry {logsToSend.Count} of them, {retries} will be discarded! Total discarded logs until now: {_totalDiscardedLogs}");
            }
            else
            {
                // we have more new logs than we allow to send in one request, so we must skip all logsToRetry logs :-(
                _totalDiscardedLogs += _logsToRetry.Count;
                Logger.LogWarning($"Failed to send {_logsToRetry.Count} logs. They will be discarded! Total discarded logs until now: {_totalDiscardedLogs}");
            }

            _logsToRetry.Clear();
        }

        // send newer enqueued logs, too
        logsToSend.AddRange(_newLogs);
        // Cleared right after copying, so logs enqueued during the request land in a fresh batch.
        _newLogs.Clear();

        if (logsToSend.Count == 0)
        {
            return;
        }

        try
        {
            _sending = true;

            SendAsync(logsToSend, (status) =>
            {
                // On failure this exact list is requeued and combined with new logs on a later
                // frame.
                OnLogsSent(status, logsToSend);
            });
        }
        catch (Exception e)
        {
            Logger.LogError("Could not send " + logsToSend.Count + " logs!\n" + e);
        }
    }

    private void OnLogsSent(bool success, List<T> logs)
    {
        _sending = false;

        // The discard tally is reset only after a successful send.
        if (success)
        {
            // all good!
            _totalDiscardedLogs = 0;
        }
        else
        {
            _logsToRetry.AddRange(logs);
        }
    }
}
