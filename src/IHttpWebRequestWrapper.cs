/*
 * Defines the request members callers rely on, so code can use another implementation in place of
 * a live HttpWebRequest; credentials can only be set.
 */
using System;
using System.IO;
using System.Net;

public interface IHttpWebRequestWrapper
{
    String Method { get; set; }
    long ContentLength { get; set; }
    IWebProxy Proxy { get; set; }
    NetworkCredential Credentials { set; }
    String ContentType { get; set; }
    String Accept { get; set; }
    WebHeaderCollection Headers { get; set; }
    IHttpWebResponseTaskWrapper GetResponseAsync();
    Stream GetRequestStream();
    void Abort();
    CookieContainer CookieContainer { get; set; }
}
