
/// <summary>
/// Fetches a guideline's source text with one request to a document endpoint keyed by id, and
/// reports it through the callback. The guideline overload only checks for null and forwards the
/// guideline's Id to the id overload. A null guideline, an empty id and an unsuccessful response
/// are each logged and reported as null rather than thrown, while a null callback throws at once.
/// </summary>
public class GuidelineSourceRequesterV4 : IGuidelineSourceRequester
{
    private INetwork _network;
    private API _api;

    public GuidelineSourceRequesterV4(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public void Request(IGuideline guideline, System.Action<string> onSourceAvailable)
    {
        if (onSourceAvailable == null)
            throw new System.ArgumentNullException(nameof(onSourceAvailable));

        if (guideline == null)
        {
            Logger.LogError("Guideline is null, cannot fetch source content!");
            onSourceAvailable.Invoke(null);
            return;
        }

        Request(guideline.Id, onSourceAvailable);
    }

    public void Request(string id, System.Action<string> onSourceAvailable)
    {
        if (onSourceAvailable == null)
            throw new System.ArgumentNullException(nameof(onSourceAvailable));

        if (string.IsNullOrEmpty(id))
        {
            Logger.LogError("Requested guideline id is undefined!");
            onSourceAvailable.Invoke(null);
            return;
        }

        // The result reaches the caller only through this response lambda. The id is placed
        // between id tags inside the parameters query value.
        _network.SendRequestAsync(_api.Url + "/data/document/getdocumentxml?parameters=<id>" + id + "</id>", (IHttpResponse r) => OnSourceRequestDone(r, onSourceAvailable));
    }

    private void OnSourceRequestDone(IHttpResponse response, System.Action<string> onSourceAvailable)
    {
        // A StatusDone of false counts as failure and yields null. Otherwise the body text is
        // forwarded unchanged as the source.
        if (!response.StatusDone)
        {
            Logger.LogError("An error occurred while requesting guideline source content!");
            onSourceAvailable.Invoke(null);
            return;
        }
        
        onSourceAvailable.Invoke(response.Text);
    }        
}
