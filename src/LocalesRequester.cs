/*
 * Fetches locale data over the network, fills a held ILocales instance with it and hands that
 * instance to a caller's callback. Request stores the callback and starts the request; the
 * response handler fills the instance on success, or passes null after an HTTP or parsing failure.
 */
using System;

/// <summary>
/// Utility class handling requests made to the API for obtention of <see cref="ILocales"/>.
/// </summary>
public class LocalesRequester : ILocalesRequester
{
    readonly INetwork _network = null;
    readonly API _api = null;
    Action<ILocales> _onLocalesAvailable;
    ILocales _locales;

    LocalesRequester(INetwork network, API api, ILocales locales)
    {
        _network = network;
        _api = api;
        _locales = locales;
    }

    public void Request(Action<ILocales> onLocalesAvailable)
    {
        // The callback is stored in a field, so a second Request before the first answer replaces
        // it, and both responses then go to the newer callback.
        _onLocalesAvailable = onLocalesAvailable ?? throw new ArgumentNullException(nameof(onLocalesAvailable));

        _network.SendRequestAsync(uri: _api.Url + "/privates/instance/translation/legacy", onHttpResponseReceived: OnLocalesRequestAnswered);
    }

    private void OnLocalesRequestAnswered(IHttpResponse response)
    {
        // Each success hands back the same instance supplied at construction, filled in place, not
        // a new object.
        ILocales result = _locales;
        if (response.StatusDone)
        {
            try
            {
                _locales.Populate(serializedSource: response.Text);
            }
            catch (Exception e)
            {
                Logger.LogError($"Locales deserialization failed: {e.Message}\nSerialized content: {response.Text}");
                result = null;
            }
        }
        else
        {
            Logger.LogError($"Error requesting : {response.RequestURI}\n");
            result = null;
        }

        // Callers must handle null, which stands for any failure.
        _onLocalesAvailable(result);
    }
}
