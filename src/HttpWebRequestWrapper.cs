/*
 * Wraps an HttpWebRequest so callers can set method, headers, proxy, cookies and credentials,
 * write a body through GetRequestStream, then read the reply through GetResponseAsync. Each member
 * forwards straight to the one underlying request and keeps no state of its own.
 */
using System;
using System.IO;
using System.Net;

public class HttpWebRequestWrapper : IHttpWebRequestWrapper
{
    private readonly HttpWebRequest _httpWebRequest;

    public HttpWebRequestWrapper(Uri uri)
    {
        if (uri == null)
        {
            throw new ArgumentNullException("uri");
        }
        // WebRequest.Create picks the request type by URI scheme, so this cast throws
        // InvalidCastException for schemes such as file that yield no HttpWebRequest.
        _httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
    }


    public String Method
    {
        set { _httpWebRequest.Method = value; }
        get { return _httpWebRequest.Method; }
    }

    public long ContentLength
    {
        set { _httpWebRequest.ContentLength = value; }
        get { return _httpWebRequest.ContentLength; }
    }

    public IWebProxy Proxy
    {
        set { _httpWebRequest.Proxy = value; }
        get { return _httpWebRequest.Proxy; }
    }

    /// <summary>
    /// Set-only, so callers can supply credentials but cannot read them back.
    /// </summary>
    public NetworkCredential Credentials
    {
        set { _httpWebRequest.Credentials = value; }
    }

    public String ContentType
    {
        set { _httpWebRequest.ContentType = value; }
        get { return _httpWebRequest.ContentType; }
    }

    public String Accept
    {
        set { _httpWebRequest.Accept = value; }
        get { return _httpWebRequest.Accept; }
    }

    public WebHeaderCollection Headers
    {
        set { _httpWebRequest.Headers = value; }
        get { return _httpWebRequest.Headers; }
    }

    /// <summary>
    /// Starts the request and hands the pending response task to HttpWebResponseTaskWrapper.
    /// </summary>
    public IHttpWebResponseTaskWrapper GetResponseAsync()
    {
        return new HttpWebResponseTaskWrapper(_httpWebRequest.GetResponseAsync());
    }

    public Stream GetRequestStream()
    {
        return _httpWebRequest.GetRequestStream();
    }

    public void Abort()
    {
        _httpWebRequest.Abort();
    }

    public CookieContainer CookieContainer
    {
        get { return _httpWebRequest.CookieContainer; }
        set { _httpWebRequest.CookieContainer = value; }
    }
}
