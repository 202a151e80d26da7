/*
 * Fetches a list of elements over the network: subclasses build the URI, HTTP method, request body
 * and extra headers from a filter, and Request sends them asynchronously at medium priority. The
 * response, the filter and the caller's callback then go to the subclass's OnElementsAvailable.
 */
using System;
using System.Collections.Generic;

public abstract class ElementListRequester<TElement, TFilter> : IElementListRequester<TElement, TFilter>
        where TElement : IElement where TFilter : IElementFilter
{
    /// <summary>
    /// Static fields are separate for each closed generic type, so each TElement and TFilter pair
    /// keeps its own instance, which stays null until a subclass constructor runs.
    /// </summary>
    private static ElementListRequester<TElement, TFilter> _instance;

    public static ElementListRequester<TElement, TFilter> GetInstance()
    {
        return _instance;
    }

    protected readonly INetwork _network;

    protected readonly API _api;

    protected abstract string BuildRequestURI(TFilter filter);

    protected abstract MethodType GetMethodType();

    protected abstract byte[] FillRequestPost(TFilter filter);

    protected abstract IHttpHeaders GetAdditionalHeaders();

    protected abstract void OnElementsAvailable(IHttpResponse response, TFilter filter,
                                                Action<List<TElement>, List<string>> onElementListReceivedCallback);

    protected ElementListRequester(INetwork network, API api)
    {
        // Each new construction replaces the instance that GetInstance returns.
        _instance = this;

        _network = network;
        _api = api;
    }

    public void Request(TFilter filter, Action<List<TElement>, List<string>> onElementReceivedCallback)
    {
        if (onElementReceivedCallback == null) throw new ArgumentNullException("onElementReceivedCallback");
        if (filter == null) throw new ArgumentNullException("filter");

        _network.SendRequestAsync(BuildRequestURI(filter),
                                  response =>
                                  {
                                      // The caller's callback is reached only through this
                                      // subclass hook.
                                      OnElementsAvailable(response, filter, onElementReceivedCallback);
                                  },
                                  Priority.MEDIUM, GetMethodType(), FillRequestPost(filter),
                                  -1L, GetAdditionalHeaders());
    }
}
