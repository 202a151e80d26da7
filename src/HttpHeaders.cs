/*
 * Holds request headers as lowercased, trimmed names mapped to lists of trimmed values, and copies
 * them onto an outgoing web request. The constructor copies the given dictionary value by value
 * into new lists, so later changes to the caller's lists do not reach it. Concatenate builds a new
 * instance from these headers plus another set and does not alter either source.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

public class HttpHeaders : IHttpHeaders
{
    public Dictionary<string, List<string>> Headers { get; }

    public HttpHeaders(Dictionary<string, List<string>> headers)
    {
        if (headers == null)
            throw new ArgumentNullException(nameof(headers));

        Headers = new Dictionary<string, List<string>>();
        
        foreach (KeyValuePair<string, List<string>> header in headers)
        {
            // An entry whose value list is null is skipped rather than failing.
            if (header.Value == null)
                continue;

            foreach (string value in header.Value)
                AddHeader(header.Key, value);
        }
    }

    public void SetHeader(string name, string value)
    {
        Logger.Log($"Setting header {name}", Logger.DebugMask.NETWORK);

        name = name.ToLower().Trim();
        value = value.Trim();
        // Replaces every earlier value of this name with the single new one.
        Headers[name] = new List<string> { value };
    }

    private void AddHeader(string name, string value)
    {
        Logger.Log($"Adding header {name}", Logger.DebugMask.NETWORK);

        name = name.ToLower().Trim();
        value = value.Trim();
        if (!Headers.ContainsKey(name))
            Headers[name] = new List<string>();

        Headers[name].Add(value);
    }

    public void Setup(IHttpWebRequestWrapper webRequest)
    {
        foreach (KeyValuePair<string, List<string>> header in Headers)
        {
            var headerName = header.Key.ToLower();
            var headerValues = header.Value;

            //ignore cookie header, as this is already managed separately
            if (headerValues == null || headerValues.Count <= 0 || headerName.Equals("cookie"))
                continue;

            // Content-Type and Accept are set through dedicated request properties and take only
            // the first value; e.g. accept ["a", "b"] sets Accept to "a".
            if (headerName.Equals("content-type"))
                webRequest.ContentType = headerValues[0];
            else if (headerName.Equals("accept"))
                webRequest.Accept = headerValues[0];
            else
            {
                // Any other header is added once per value, so a name with several values is sent
                // several times.
                foreach (string headerValue in headerValues)
                {
                    webRequest.Headers.Add(headerName, headerValue);
                }
            }
        }
    }

    public IHttpHeaders Concatenate(IHttpHeaders additionalHeaders)
    {
        // Create fully new object instead of reusing an existing one to make sure
        // that anything we do we can not change the original object which shouldn't be modified
        IHttpHeaders finalHeaders = new HttpHeaders(Headers);
        try
        {
            // Dictionary.Add throws on a name that is already present, and the partly filled copy
            // is then discarded, so one clashing name drops every additional header.
            additionalHeaders.Headers.ToList().ForEach(x => finalHeaders.Headers.Add(x.Key, x.Value)); // Catch exception if trying to override existing headers
        }
        catch (Exception e)
        {
            Logger.LogError($"Trying to override common headers is not allowed. Return common headers copy.\n{e.Message}");
            return new HttpHeaders(Headers);
        }
        return finalHeaders;
    }
}
