/*
 * Contract for a changeable header set that can be copied onto a request and combined with another
 * set.
 */
using System.Collections.Generic;
using Zenject;

public interface IHttpHeaders
{
    Dictionary<string, List<string>> Headers { get; }
    void SetHeader(string name, string value);
    void Setup(IHttpWebRequestWrapper webRequest);
    IHttpHeaders Concatenate(IHttpHeaders additionalHeaders);
}
