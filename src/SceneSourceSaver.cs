/// <summary>
/// Validates a save request, then calls the subclass hooks in a fixed order to build the body, URI
/// and headers, posts it at low priority, and lets the subclass turn the response into a success
/// flag.
/// </summary>
public abstract class SceneSourceSaver : ISceneSourceSaver
{
    protected readonly API _api;
    private readonly INetwork _network;
    protected SourceSaverRequestType _requestType;

    protected SceneSourceSaver(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public void Save(string sceneId, string sceneSource, System.Action<bool> onSceneSourceSaved,
        SourceSaverRequestType requestType, string sceneData = null)
    {
        if (onSceneSourceSaved == null)
        {
            throw new System.ArgumentNullException(nameof(onSceneSourceSaved));
        }

        // An empty sceneId or sceneSource is rejected with the same exception as null.
        if (string.IsNullOrEmpty(sceneId))
        {
            throw new System.ArgumentNullException(nameof(sceneId));
        }

        if (string.IsNullOrEmpty(sceneSource))
        {
            throw new System.ArgumentNullException(nameof(sceneSource));
        }

        // Stored before the hooks run, since they branch on it; each call overwrites it.
        _requestType = requestType;
        var buffer = FillRequestPost(sceneId, sceneSource, sceneData);
        var uri = BuildRequestURI(sceneId);
        // Headers are fetched after the body so a subclass may derive them from what
        // FillRequestPost produced.
        var headers = GetAdditionalHeaders();

        _network.SendRequestAsync(uri, response => OnSceneSourceSaved(response, onSceneSourceSaved), Priority.LOW,
            MethodType.POST, buffer, -1, headers);
    }

    protected abstract string BuildRequestURI(string sceneId);
    protected abstract byte[] FillRequestPost(string sceneId, string sceneSource, string sceneData);
    protected abstract IHttpHeaders GetAdditionalHeaders();
    protected abstract void OnSceneSourceSaved(IHttpResponse response, System.Action<bool> onSceneSourceSaved);
}
