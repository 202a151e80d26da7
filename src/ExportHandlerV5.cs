/*
 * Runs exports against a JSON API that supports only PNG. Creation posts the serialized model as
 * JSON to a path specific to the guideline and gets back a job id. CheckExportCreationResponse
 * turns that id into _pingUrl, which each later ping requests. Polling continues while the job is
 * pending or processing. It stops when the job succeeds or fails, or when a reply cannot be read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ExportHandlerV5 : ExportHandler
{
    public class ExportCreationResponse
    {
        [JsonProperty("jobId")]
        public string JobId { get; private set; }
    }

    public class PingResponse
    {
        /// <summary>
        /// Server job states: only SUCCESSFUL and FAILED end polling in ShouldStopPing.
        /// </summary>
        public enum JobStatus
        {
            PENDING,
            PROCESSING,
            SUCCESSFUL,
            FAILED,
        }

        [JsonProperty("status")]
        public JobStatus Status { get; private set; }

        [JsonProperty("fileURL")]
        public string FileUrl { get; private set; }
    }

    private readonly string _apiUrl;
    private readonly INetwork _network;
    private readonly IHttpHeadersFactory _httpHeadersFactory;
    private readonly ISerializer _serializer;

    /// <summary>
    /// Built from the job id in CheckExportCreationResponse, so it is set only after a creation
    /// reply has been read.
    /// </summary>
    private string _pingUrl;

    private ExportHandlerV5(string guidelineId, ExportType type, INetwork network, API api,
        IHttpHeadersFactory headersFactory, ISerializer serializer) : base(guidelineId, type)
    {
        _network = network;
        _apiUrl = api.Url;
        _httpHeadersFactory = headersFactory;
        _serializer = serializer;
    }

    protected override void CreateExportInternal(IExportModel exportModel)
    {
        // Unlike the XML handler, the body is the serialized model with no prefix, and it is sent
        // with a JSON content type.
        string payload = exportModel.Serialize();

        switch (_type)
        {
            case ExportType.PNG:
                SendExportRequest(_apiUrl + "/privates/guidelines/" + _guidelineId + "/export3dViews", payload,
                    OnExportCreationResponse);
                break;
            default:
                // Every type other than PNG fails at once, inside the CreateExport call itself.
                InvokeCallback(false, null);
                break;
        }
    }

    protected override bool CheckExportCreationResponse(string responseText)
    {
        try
        {
            var exportCreationResponse = _serializer.Deserialize<ExportCreationResponse>(responseText);
            // Example: jobId "abc" gives apiUrl + "/privates/guidelines/" + id +
            // "/export3dViews/abc". A missing jobId is not rejected: null concatenates as an empty
            // string, so the URL ends in "/export3dViews/" and the check still returns true.
            _pingUrl = _apiUrl + "/privates/guidelines/" + _guidelineId + "/export3dViews/" + exportCreationResponse.JobId;

            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("Could not deserialize export response " + e);
        }

        return false;
    }

    protected override bool ShouldStopPing(string responseText, out bool success, out string fileUrl)
    {
        fileUrl = null;
        success = false;

        try
        {
            var pingResponse = _serializer.Deserialize<PingResponse>(responseText);

            switch (pingResponse.Status)
            {
                case PingResponse.JobStatus.SUCCESSFUL:
                    fileUrl = pingResponse.FileUrl;
                    // A successful job with no file URL still stops polling, but it is reported as
                    // a failure.
                    success = !string.IsNullOrEmpty(fileUrl);
                    return true;
                case PingResponse.JobStatus.FAILED:
                    return true;
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Could not deserialize ping response " + e);
            // An unreadable reply ends the export with failure instead of polling again.
            return true;
        }

        // PENDING, PROCESSING and any other status value fall through to here and keep polling.
        return false;
    }

    protected override void SendPingRequest(Action<IHttpResponse> onPingAnswered)
    {
        // Pings use the network's default options, with no body and no extra headers.
        _network.SendRequestAsync(_pingUrl, onPingAnswered);
    }

    private void SendExportRequest(string url, string payload, Action<IHttpResponse> onHttpResponseReceived,
        long timeoutMs = -1)
    {
        Logger.Log(_type + ": Sending export request = " + payload);

        var byteRequest = System.Text.Encoding.UTF8.GetBytes(payload);

        // Content-Type is the only header added to creation requests.
        var headers = _httpHeadersFactory.Create(new Dictionary<string, List<string>>
        {
            {
                "Content-Type", new List<string>
                {
                    "application/json"
                }
            },
        });

        _network.SendRequestAsync(url, onHttpResponseReceived,
            Priority.HIGH, MethodType.POST, byteRequest, timeoutMs, headers);
    }
}
