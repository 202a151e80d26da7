/*
 * Runs an export on a server by first creating it and then polling until the result is known, and
 * reports the outcome to a caller through a callback. CreateExport stores the callback and hands
 * the model to a subclass's CreateExportInternal. The subclass sends the request and routes the
 * reply to OnExportCreationResponse, which checks it with CheckExportCreationResponse and starts
 * polling. Each poll goes through SendPingRequest and ShouldStopPing, and WaitForNextPing spaces
 * the polls. A cancel flag shared by all these steps stops further polls and suppresses the
 * callback.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public enum ExportType
{
    PDF,
    PNG,
    PNG_BATCHES,
    PNGHD,
    BLUEPRINT,
    EXCEL,
    COLLADA,
    SNAPSHOT,
    PPT
}

public interface IExportHandler
{
    void CancelExport();
    void CreateExport(IExportModel exportModel, Action<bool, string, ExportType> onExportDone);
}

public abstract class ExportHandler : IExportHandler
{
    /// <summary>
    /// Fixed at construction, passed back in every callback, and used by subclasses to choose the
    /// endpoint.
    /// </summary>
    protected readonly ExportType _type;
    protected readonly string _guidelineId;
    /// <summary>
    /// Set by CreateExport; InvokeCallback calls it without a null check, so it must be set before
    /// any response handler runs.
    /// </summary>
    protected Action<bool, string, ExportType> _onExportDone;

    /// <summary>
    /// Time the current ping was sent, taken before sending so that the wait in WaitForNextPing
    /// counts the round trip.
    /// </summary>
    private float _pingStartTime;
    /// <summary>
    /// Minimum number of seconds between the starts of two consecutive pings.
    /// </summary>
    private const int _pingTimer = 5;

    /// <summary>
    /// Never reset once set, so a cancelled handler stays silent for the rest of its life.
    /// </summary>
    private bool _isCancelled;

    [Inject]
    [UsedImplicitly]
    protected ExportHandler(string guidelineId, ExportType type)
    {
        // Both null and empty ids are rejected.
        if (string.IsNullOrEmpty(guidelineId))
        {
            throw new ArgumentNullException("guidelineId");
        }

        _guidelineId = guidelineId;
        _type = type;
    }

    /// <summary>
    /// A request already in flight still completes, but its reply produces no callback and no
    /// further ping.
    /// </summary>
    public void CancelExport() => _isCancelled = true;

    public void CreateExport(IExportModel exportModel, Action<bool, string, ExportType> onExportDone)
    {
        // A null callback throws here, outside the try, so no request is ever sent.
        _onExportDone = onExportDone ?? throw new ArgumentNullException("onExportDone");

        try
        {
            // Only exceptions thrown synchronously by the subclass are caught; errors in later
            // response handlers are not routed here.
            CreateExportInternal(exportModel);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not serialize export model for " + _type + "\n" + e);
            InvokeCallback(false, null);
        }
    }

    protected void InvokeCallback(bool success, string url)
    {
        if (!_isCancelled)
        {
            _onExportDone(success, url, _type);
        }
    }

    /// <summary>
    /// Shared creation-response handler for subclasses: a rejected reply ends the export with
    /// failure, and an accepted one starts polling.
    /// </summary>
    protected void OnExportCreationResponse(IHttpResponse response)
    {
        string responseText = response.Text;

        Logger.Log("Export creation response text : " + responseText);

        if (!CheckExportCreationResponse(responseText))
        {
            InvokeCallback(false, null);
            return;
        }

        Ping();
    }

    protected abstract void CreateExportInternal(IExportModel exportModel);
    protected abstract bool CheckExportCreationResponse(string responseText);

    private void Ping()
    {
        if (_isCancelled)
        {
            return;
        }

        _pingStartTime = Time.realtimeSinceStartup;

        SendPingRequest(OnPingAnswered);
    }

    private void OnPingAnswered(IHttpResponse response)
    {
        string responseText = response.Text;

        Logger.Log("Ping reponse text : " + responseText);

        bool success;
        string fileUrl;
        if (ShouldStopPing(responseText, out success, out fileUrl))
        {
            InvokeCallback(success, fileUrl);
            return;
        }

        // There is no retry limit: polling repeats for as long as ShouldStopPing returns false.
        WaitForNextPing(Time.realtimeSinceStartup);
    }

    protected abstract void SendPingRequest(Action<IHttpResponse> onPingAnswered);
    protected abstract bool ShouldStopPing(string responseText, out bool success, out string fileUrl);

    private async Task WaitForNextPing(float realtimeSinceStartup)
    {
        // Example: a ping sent at 10.0 s and answered at 11.5 s gives 5 - 1.5 = 3.5, so the next
        // ping waits 3500 ms; a reply that takes 6 s gives -1, and the next ping goes out at once.
        float waitTime = _pingTimer - (realtimeSinceStartup - _pingStartTime);

        if (waitTime > 0)
        {
            await Task.Delay((int) (waitTime * 1000));
        }

        Ping();
    }
}

/// <summary>
/// Zenject factory that builds a handler from a guideline id and an export type; the container
/// binding decides which concrete handler it creates.
/// </summary>
public class ExportHandlerFactory : PlaceholderFactory<string, ExportType, IExportHandler>
{
}
