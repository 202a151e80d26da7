
/// <summary>
/// Fetches a guideline's source in one of two ways. By id, it first requests file details, parses
/// them into a FileDetails to get a download URL, then downloads that URL. By guideline object, it
/// downloads the guideline's own SourceUrl directly. Both paths end in RequestSource, which reports
/// the body text, or null on failure, through the callback. The protected constructor and fields
/// let subclasses build other URLs and reuse RequestSource.
/// </summary>
public class GuidelineSourceRequesterV5 : IGuidelineSourceRequester
{
    protected INetwork _network;
    protected API _api;

    protected GuidelineSourceRequesterV5(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public virtual void Request(string id, System.Action<string> onSourceAvailable)
    {
        if (onSourceAvailable == null)
            throw new System.ArgumentNullException(nameof(onSourceAvailable));

        if (string.IsNullOrEmpty(id))
        {
            Logger.LogError("Requested guideline id is undefined!");
            onSourceAvailable.Invoke(null);
            return;
        }
        
        // This response carries file details, not the source itself, so it goes to
        // OnFileDetailsAvailable to extract the real download URL.
        _network.SendRequestAsync(_api.Url + "/guidelines/" + id + "/files/source", (IHttpResponse r) => OnFileDetailsAvailable(r, onSourceAvailable));
    }
    
    public virtual void Request(IGuideline guideline, System.Action<string> onSourceAvailable)
    {
        if (onSourceAvailable == null)
            throw new System.ArgumentNullException(nameof(onSourceAvailable));

        if (guideline == null)
        {
            Logger.LogError("Guideline is null, cannot fetch source content!");
            onSourceAvailable.Invoke(null);
            return;
        }

        // A set SourceUrl wins. Otherwise, a guideline not migrated from V4 simply has no source
        // and gets an empty string, while a migrated one lacking a V5 URL is an error and gets
        // null.
        if (!string.IsNullOrEmpty(guideline.SourceUrl))
        {
            RequestSource(guideline.SourceUrl, onSourceAvailable);
            return;
        }
        else if (!guideline.IsMigratedFromV4)
        {
            Logger.LogWarning("No guideline source found for guideline.");
            onSourceAvailable.Invoke(string.Empty);
            return;
        }
        
        Logger.LogError("No guideline source V5 found for this migrated guideline.");
        onSourceAvailable.Invoke(null);
    }

    private void OnFileDetailsAvailable(IHttpResponse response, System.Action<string> onSourceAvailable)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("An error occurred while requesting guideline source file url!");
            onSourceAvailable.Invoke(null);
            return;
        }

        // Parsing and starting the download share one try. A malformed details body, or an
        // exception while starting the request, is therefore logged and reported as null instead
        // of escaping the network callback.
        try
        {
            FileDetails details = new FileDetails();
            details.Populate(response.Text);
            
            RequestSource(details.Url, onSourceAvailable);
        }
        catch (System.Exception e)
        {
            Logger.LogError("An error occurred while retrieving guideline source file url! " + e);
            onSourceAvailable.Invoke(null);
        }
    }         
    
    /// <summary>
    /// An empty or null URL fails at once with null and makes no network call.
    /// </summary>
    protected void RequestSource(string url, System.Action<string> onSourceAvailable)
    {
        if (string.IsNullOrEmpty(url))
        {
            Logger.LogError("Guideline source file url is undefined, cannot fetch content!");
            onSourceAvailable.Invoke(null);
            return;
        }

        _network.SendRequestAsync(url, (IHttpResponse r) => OnSourceAvailable(r, onSourceAvailable));
    }

    /// <summary>
    /// A StatusDone of false yields null; on success the body text is the source.
    /// </summary>
    private void OnSourceAvailable(IHttpResponse response, System.Action<string> onDocumentAvailable)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("An error occurred while requesting guideline source content!");
            onDocumentAvailable.Invoke(null);
            return;
        }
        
        onDocumentAvailable.Invoke(response.Text);
    }        
}
