/*
 * Sends batches of action logs as JSON to the private action-log endpoint. Zenject fills the
 * collaborators through Init. On each send the base LogSender calls the three overrides:
 * BuildRequestURI gives the target, FillRequestPost gives the body and GetAdditionalHeaders gives
 * a JSON Content-Type header. The body wraps the logs with the session's element id and the
 * guideline type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Zenject;

/// <summary>
/// ActionLogSender is a MonoBehaviour that provides methods for serializing log data and for sending log posts to the correct URI with additional headers over the network.
/// </summary>
public class ActionLogSender : LogSender<IActionLog>
{
    private IHttpHeadersFactory _httpHeadersFactory;
    private ISerializer _serializer;
    private IGuidelineTypes _guidelineTypes;
    private IEncoding _encoding;

    [Inject]
    protected void Init(IHttpHeadersFactory httpHeadersFactory, ISerializer serializer, IGuidelineTypes guidelineTypes, IEncoding encoding)
    {
        _httpHeadersFactory = httpHeadersFactory;
        _serializer = serializer;
        _guidelineTypes = guidelineTypes;
        _encoding = encoding;
    }

    protected override string BuildRequestURI()
    {
        // Plain concatenation, so a Url ending in a slash gives a double slash.
        return _api.Url + "/privates/logs/display3d/actionlogs";
    }

    protected override byte[] FillRequestPost(List<IActionLog> logs)
    {
        var actionLogsPost = new ActionLogsPOST
        {
            ElementId = this.ElementId,
            ActionLogs = logs,
            Type = _guidelineTypes.Guideline
        };

        try
        {
            var json = _serializer.Serialize(actionLogsPost, true, false);
            return _encoding.GetUTF8Bytes(json);
        }
        catch (Exception e)
        {
            // Serialization or encoding failures surface as ArgumentException. The base class
            // catches it, logs it and reports failure, so LateUpdate queues the batch for retry.
            throw new ArgumentException("Could not generate post data for ActionLogSender request: " + e.Message, e);
        }
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return _httpHeadersFactory.Create(new Dictionary<string, List<string>>
                {
                    { "Content-Type", new List<string> { "application/json" } }
                });
    }

    public class ActionLogsPOST
    {
        [JsonProperty(PropertyName = "elementId")]
        public string ElementId { get; set; }
        
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        
        [JsonProperty(PropertyName = "actions")]
        public List<IActionLog> ActionLogs { get; set; }
    }
}
