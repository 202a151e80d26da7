/*
 * Sends a composite source to a server as a POST request and hands the resulting URL back through
 * a callback. Export checks its inputs, asks the subclass for the body, URI and headers in that
 * order, then sends the request; the subclass parses the response.
 */
using System;
using UnityEngine;

public abstract class CompositeExporter : ICompositeExporter
{
    private readonly INetwork _network;
    protected readonly API _api;

    public void Export(string compositeSource, Action<string> onCompositeUrlReceived)
    {
        if (string.IsNullOrEmpty(compositeSource))
            throw new ArgumentNullException("compositeSource");

        if (onCompositeUrlReceived == null)
            throw new ArgumentNullException("onCompositeUrlReceived");

        // The body is built before the headers, so a subclass can prepare header state while it
        // fills the body.
        var byteData = FillRequestPost(compositeSource);
        var URI = BuildRequestURI();
        var headers = GetAdditionalHeaders();
        
        _network.SendRequestAsync(URI, response => OnCompositeInfoReceived(response, onCompositeUrlReceived),
            Priority.HIGH, MethodType.POST, byteData, -1, headers);
    }

    protected CompositeExporter(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    protected abstract string BuildRequestURI();
    protected abstract byte[] FillRequestPost(string compositeSource);
    protected abstract IHttpHeaders GetAdditionalHeaders();
    protected abstract void OnCompositeInfoReceived(IHttpResponse response, Action<string> onCompositeUrlReceived);
}
