using System.Net;
using Zenject;

public interface IHttpResponse
{
    bool StatusDone { get; }
    byte[] Bytes { get; }
    string Text { get; }
    UnityEngine.Texture2D Texture { get; }
    string RequestURI { get; }
    int RequestUID { get; } // This Request ID is used to objects bonded to requests, such as callback functions that will receive this response
    
    CookieCollection Cookies { get; }
    string[] AllHeadersKeys { get; }
    /// <summary>
    /// In HttpResponse this returns null when the header is absent.
    /// </summary>
    string[] GetHeaderValues(string headerKey);
}
