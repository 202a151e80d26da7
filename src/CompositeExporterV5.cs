/*
 * Uploads the composite as a multipart form file together with the session's element id, then
 * turns the server's element reply into an item sheet URL. FillRequestPost stores the built form
 * in a field that GetAdditionalHeaders reads later, so the base class's body-then-headers order is
 * required. Each export replaces the previous form. A failed status or a deserialization error is
 * logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class CompositeExporterV5 : CompositeExporter
{
    private readonly ISessionInfo _sessionInfo;
    private readonly IItemSheetUrlProvider _itemSheetUrlProvider;
    private readonly ISerializer _serializer;
    /// <summary>
    /// Not readonly because each FillRequestPost replaces it, so the content type header matches
    /// the payload just built.
    /// </summary>
    private IMultipartForm _multipartForm;
    private readonly MultipartFormFactory _multipartFormFactory;
    private static readonly Encoding _encoding = Encoding.UTF8;

    private CompositeExporterV5(INetwork network, API api, ISessionInfo sessionInfo, IItemSheetUrlProvider itemSheetUrlProvider,
        ISerializer serializer, MultipartFormFactory multipartFormFactory) :
        base(network, api)
    {
        _sessionInfo = sessionInfo;
        _itemSheetUrlProvider = itemSheetUrlProvider;
        _serializer = serializer;
        _multipartFormFactory = multipartFormFactory;
    }

    protected override void OnCompositeInfoReceived(IHttpResponse response,
        Action<string> onCompositeItemReceived)
    {
        // A request that did not complete skips parsing, and its response text goes to the log.
        if (!response.StatusDone)
        {
            Logger.LogError("An error occurred while requesting the composite! \n" + response.Text);
            onCompositeItemReceived(null);
            return;
        }

        try
        {
            var element = _serializer.Deserialize<IElement, Element>(response.Text);
            // Only the deserialized element's Id is used, combined with the session's client base
            // URL.
            var itemSheetUrl = _itemSheetUrlProvider.GetUrl(_sessionInfo.ClientBaseUrl, element.Id);
            
            onCompositeItemReceived(itemSheetUrl);
        }
        catch (Exception ex)
        {
            Logger.LogError("Composite deserialization failed:\n" + response.Text + "\n" + ex);
            onCompositeItemReceived(null);
        }
    }

    protected override byte[] FillRequestPost(string compositeSource)
    {
        var postParameters = BuildPostParameters(compositeSource);
        _multipartForm = _multipartFormFactory.Create(postParameters);

        return _multipartForm.Payload;
    }

    private Dictionary<string, object> BuildPostParameters(string compositeSource)
    {
        var postParameters = new Dictionary<string, object>();
        // The source is UTF-8 encoded and sent as a file part named itemFile.xml.
        postParameters.Add("itemFile", new FileParameter(_encoding.GetBytes(compositeSource), "itemFile.xml"));
        postParameters.Add("guidelineId", _sessionInfo.ElementId);
        return postParameters;
    }

    protected override string BuildRequestURI()
    {
        return $"{_api.Url}/privates/composite3D/fromGuideline";
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        // FillRequestPost must have run first in the same export.
        return _multipartForm.ContentTypeHeader;
    }
}
