/*
 * Turns a URI string into a request wrapper, parsing it with new Uri first.
 */
using System;
using Zenject;

public class HttpWebRequestFactory : PlaceholderFactory<string, IHttpWebRequestWrapper>
{
    public override IHttpWebRequestWrapper Create(string uri)
    {
        return new HttpWebRequestWrapper(new Uri(uri));
    }
}
