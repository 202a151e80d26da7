/*
 * Runs exports against endpoints that take a "parameters=" POST body and answer in XML.
 * CreateExportInternal picks an endpoint and a reply handler from the export type. PDF, PNG,
 * BLUEPRINT and COLLADA go through the base creation check and polling. PNG_BATCHES and PNGHD
 * report success with no URL as soon as creation is accepted. PPT and EXCEL wait on one long
 * request whose reply already holds the file URL. The URL from the creation reply is stored in
 * _fileUrl, sent with every ping, and returned when a ping answers true.
 */
using System;
using System.IO;
using System.Xml.Serialization;

public class ExportHandlerV4 : ExportHandler
{
    private static string _createPDFExportURLEndoint = "/data/guideline/exportpdf3dpreview";
    private static string _createPNGExportURLEndpoint = "/data/guideline/exportpng3d";
    /// <summary>
    /// PPT and EXCEL post to the same path with the same handler and timeout, so they differ only
    /// in the payload they post.
    /// </summary>
    private static string _createPPTExportURLEndpoint = "/data/guideline/export";
    private static string _createBlueprintExportURLEndpoint = "/data/guideline/exportblueprint";
    private static string _createExcelExportURLEndpoint = "/data/guideline/export";
    private static string _create3DExportURLEndpoint = "/data/guideline/export3D";
    private static string _pingEndoint = "/data/file/ping";

    private readonly string _apiUrl;
    private readonly INetwork _network;

    /// <summary>
    /// Written by CheckExportCreationResponse, then read by SendPingRequest and ShouldStopPing, so
    /// pings always refer to the last accepted creation.
    /// </summary>
    private string _fileUrl;

    /// <summary>
    /// Matches a reply shaped as an item element whose text becomes Val.
    /// </summary>
    [XmlRoot("item")]
    public class ExportCreationResponseModel
    {
        [XmlText]
        public string Val;
    }

    /// <summary>
    /// Same item root, but the text is parsed as a boolean; text that is not a boolean makes
    /// Deserialize throw, which ShouldStopPing catches.
    /// </summary>
    [XmlRoot("item")]
    public class PingResponseModel
    {
        [XmlText]
        public bool Val;
    }

    private ExportHandlerV4(string guidelineId, ExportType type, INetwork network, API api) : base(guidelineId, type)
    {
        _network = network;
        // Read once here and used as the prefix for every endpoint path.
        _apiUrl = api.Url;
    }

    protected override void CreateExportInternal(IExportModel exportModel)
    {
        // The serialized model is appended as is after "parameters=".
        string payload = "parameters=" + GetSerializedModel(exportModel);

        switch (_type)
        {
            case ExportType.PDF:
                SendExportRequest(_apiUrl + _createPDFExportURLEndoint, payload,
                    OnExportCreationResponse);
                break;
            case ExportType.PNG:
                SendExportRequest(_apiUrl + _createPNGExportURLEndpoint, payload,
                    OnExportCreationResponse);
                break;
            case ExportType.PNG_BATCHES:
                SendExportRequest(_apiUrl + _createPNGExportURLEndpoint, payload,
                    OnPNGBatchesExportResponse);
                break;
            case ExportType.PPT:
                // OnExportFinishResponse reads the file URL straight from this reply with no
                // polling, so the request is allowed up to 7,200,000 ms, which is two hours.
                SendExportRequest(_apiUrl + _createPPTExportURLEndpoint, payload,
                    OnExportFinishResponse, timeoutMs: 7200000);
                break;
            case ExportType.BLUEPRINT:
                SendExportRequest(_apiUrl + _createBlueprintExportURLEndpoint, payload,
                    OnExportCreationResponse);
                break;
            case ExportType.EXCEL:
                SendExportRequest(_apiUrl + _createExcelExportURLEndpoint, payload,
                    OnExportFinishResponse, timeoutMs: 7200000);
                break;
            case ExportType.COLLADA:
                SendExportRequest(_apiUrl + _create3DExportURLEndpoint, payload,
                    OnExportCreationResponse);
                break;
            case ExportType.PNGHD:
                SendExportRequest(_apiUrl + _createPNGExportURLEndpoint, payload,
                    OnHDExportResponse);
                break;
            // No request is sent, so the caller's callback is never invoked for this type.
            case ExportType.SNAPSHOT:
                break;
        }
    }

    protected override bool CheckExportCreationResponse(string responseText)
    {
        try
        {
            var xmlReader = new StringReader(responseText);
            var serializer = new XmlSerializer(typeof(ExportCreationResponseModel));
            var creationResponse = serializer.Deserialize(xmlReader) as ExportCreationResponseModel;
            // Overwritten even when empty, so a failed check also clears the URL used by later
            // pings.
            _fileUrl = creationResponse.Val;
            xmlReader.Close();

            // An item element with empty text returns false, which ends the export with failure.
            return !string.IsNullOrEmpty(_fileUrl);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not deserialize response, export not created!\n" + e);
        }

        return false;
    }

    protected override bool ShouldStopPing(string responseText, out bool success, out string fileUrl)
    {
        // The return value always equals success, so polling stops only when the reply reads true
        // and _fileUrl is non-empty. A false reply, an unreadable reply, or an empty stored URL
        // all lead to another ping.
        fileUrl = null;
        success = false;

        PingResponseModel pingResponse;
        try
        {
            var xmlReader = new StringReader(responseText);
            var serializer = new XmlSerializer(typeof(PingResponseModel));
            pingResponse = serializer.Deserialize(xmlReader) as PingResponseModel;
            xmlReader.Close();
        }
        catch (Exception e)
        {
            Logger.LogError("Error deserializing export creation response :\n" + e + "\n");
            pingResponse = null;
        }

        if (pingResponse != null && pingResponse.Val)
        {
            fileUrl = _fileUrl;
            success = !string.IsNullOrEmpty(fileUrl);
        }

        return success;
    }

    protected override void SendPingRequest(Action<IHttpResponse> onPingAnswered)
    {
        string url = _apiUrl + _pingEndoint;
        // The stored URL is placed inside a url element as is.
        string payload = "parameters=<url>" + _fileUrl + "</url>";

        SendExportRequest(url, payload, onPingAnswered);
    }

    private void SendExportRequest(string url, string payload, Action<IHttpResponse> onHttpResponseReceived,
        long timeoutMs = -1)
    {
        Logger.Log(_type + ": Sending export request = " + payload);

        var byteRequest = System.Text.Encoding.UTF8.GetBytes(payload);

        _network.SendRequestAsync(url, onHttpResponseReceived,
            Priority.HIGH, MethodType.POST, byteRequest, timeoutMs);
    }

    private string GetSerializedModel(IExportModel exportModel)
    {
        // Only a PNGExportModelV4 gets the guideline id before serializing; any other model is
        // serialized as given.
        var pngModel = exportModel as PNGExportModelV4;
        pngModel?.SetGuidelineId(_guidelineId);

        return exportModel.Serialize();
    }

    private void OnPNGBatchesExportResponse(IHttpResponse response)
    {
        Logger.Log("PNG batches export response " + response.Text);
        HandleExportResponse(response.Text);
    }

    private void OnHDExportResponse(IHttpResponse response)
    {
        Logger.Log("HD export response " + response.Text);
        HandleExportResponse(response.Text);
    }

    /// <summary>
    /// Success is reported with a null URL, so these export types never give the caller a file
    /// location.
    /// </summary>
    private void HandleExportResponse(string response)
    {
        if (CheckExportCreationResponse(response))
        {
            InvokeCallback(true, null);
            return;
        }

        InvokeCallback(false, null);
    }

    private void OnExportFinishResponse(IHttpResponse response)
    {
        string fileUrl = null;
        bool success = false;

        // A response whose status is not done skips parsing and reports failure with a null URL.
        if (response.StatusDone)
        {
            Logger.Log("Response text : " + response.Text);

            string responseText = response.Text;

            try
            {
                var xmlReader = new StringReader(responseText);
                var serializer = new XmlSerializer(typeof(ExportCreationResponseModel));
                var creationResponse = serializer.Deserialize(xmlReader) as ExportCreationResponseModel;
                fileUrl = creationResponse.Val;
                xmlReader.Close();

                // An empty URL in an otherwise well-formed reply also counts as failure.
                success = !string.IsNullOrEmpty(fileUrl);
            }
            catch (Exception e)
            {
                Logger.LogError("Error deserializing export creation response :\n" + e + "\n");
            }
        }
        else
        {
            Logger.LogError("EXPORT NOT CREATED");
        }

        InvokeCallback(success, fileUrl);
    }
}
