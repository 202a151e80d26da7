/*
 * Saves scene source to the newer REST-style paths as a multipart form, uploading the source as a
 * UTF-8 XML file. Guideline saves need sceneData as a second field and target a private guideline
 * path, while other saves send only an item file. The form built while filling the body is kept in
 * a field so the header hook can return its content type, which relies on the base class calling
 * FillRequestPost first.
 */
using System.Collections.Generic;
using Zenject;
using System.Text;

public class SceneSourceSaverV5 : SceneSourceSaver
{
    private static readonly Encoding _encoding = Encoding.UTF8;

    private readonly MultipartFormFactory _multipartFormFactory;
    private IMultipartForm _multipartForm;

    private SceneSourceSaverV5(INetwork network, API api, MultipartFormFactory multipartFormFactory) : base(network,
        api)
    {
        _multipartFormFactory = multipartFormFactory;
    }

    protected override string BuildRequestURI(string sceneId)
    {
        var uri = _requestType == SourceSaverRequestType.GUIDELINE
            ? $"{_api.Url}/privates/guidelines/{sceneId}/files/source"
            : $"{_api.Url}/items/{sceneId}/files/source";

        return uri;
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return _multipartForm.ContentTypeHeader;
    }

    protected override byte[] FillRequestPost(string sceneId, string sceneSource, string sceneData)
    {
        Dictionary<string, object> parameters;

        if (_requestType == SourceSaverRequestType.GUIDELINE)
        {
            // Missing sceneData is an error only for guidelines, and the throw escapes from Save
            // before any request is sent.
            if (string.IsNullOrEmpty(sceneData))
            {
                throw new System.ArgumentNullException(nameof(sceneData));
            }

            parameters = BuildPostParameters(sceneSource, sceneData);
        }
        else
        {
            parameters = BuildPostParameters(sceneSource);
        }

        _multipartForm = _multipartFormFactory.Create(parameters);

        return _multipartForm.Payload;
    }

    private Dictionary<string, object> BuildPostParameters(string sceneSource, string sceneData)
    {
        var parameters = new Dictionary<string, object>();

        parameters.Add("guidelineFile", new FileParameter(_encoding.GetBytes(sceneSource), "guidelineFile.xml"));
        parameters.Add("guidelineData", sceneData);

        return parameters;
    }

    private Dictionary<string, object> BuildPostParameters(string sceneSource)
    {
        var parameters = new Dictionary<string, object>();

        parameters.Add("itemFile", new FileParameter(_encoding.GetBytes(sceneSource), "itemFile.xml"));

        return parameters;
    }

    protected override void OnSceneSourceSaved(IHttpResponse response, System.Action<bool> onSceneSourceSaved)
    {
        // Success here is just whether the request completed; the response body is not inspected.
        onSceneSourceSaved(response.StatusDone);
    }
}
