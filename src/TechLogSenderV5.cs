/*
 * Sends tech logs as JSON to the private tech-log endpoint with a JSON content-type header.
 * Zenject supplies the serializer, encoding, header factory and type registries through Init, and
 * the base LogSender calls the overrides when a batch goes out. The body's type depends on the
 * session: the guideline type inside a guideline context, otherwise the name of the composite 3D
 * object item type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Zenject;

public class TechLogSenderV5 : LogSender<ITechLog>
{
    private IHttpHeadersFactory _httpHeadersFactory;
    private ISerializer _serializer;
    private ISessionInfo _sesssionInfo;
    private IItemTypes _itemTypes;
    private IGuidelineTypes _guidelineTypes;
    private IEncoding _encoding;


    [Inject]
    private void Init(IHttpHeadersFactory httpHeadersFactory, ISerializer serializer, ISessionInfo sessionInfo, IItemTypes itemTypes, IGuidelineTypes guidelineTypes, IEncoding encoding)
    {
        _httpHeadersFactory = httpHeadersFactory;
        _serializer = serializer;
        _sesssionInfo = sessionInfo;
        _itemTypes = itemTypes;
        _guidelineTypes = guidelineTypes;
        _encoding = encoding;
    }

    protected override string BuildRequestURI()
    {
        return _api.Url + "/privates/logs/display3d/techlogs";
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        // Header names are case-insensitive in HTTP, so this lowercase key works the same as the
        // Content-Type key in the action sender.
        return _httpHeadersFactory.Create(new Dictionary<string, List<string>>
                {
                    { "content-type", new List<string> { "application/json" } }
                });
    }

    protected override byte[] FillRequestPost(List<ITechLog> techLogs)
    {
        var techLogsPOST = new TechLogsPOST
        {
            ElementId = this.ElementId,
            TechLogs = techLogs,
            Type = _sesssionInfo.GuidelineContext ? _guidelineTypes.Guideline : _itemTypes.CompositeObject3D.Name
        };

        try
        {
            var json = _serializer.Serialize(techLogsPOST, true, false);
            return _encoding.GetUTF8Bytes(json);
        }
        catch (Exception e)
        {
            // The wrapped exception is caught by the base Send or SendAsync, and the batch is
            // reported as failed.
            throw new ArgumentException("Could not generate post data for TechLogSender request: " + e.Message, e);
        }
    }

    public class TechLogsPOST
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "elementId")]
        public string ElementId { get; set; }

        [JsonProperty(PropertyName = "logs")]
        public List<ITechLog> TechLogs { get; set; }
    }
}
