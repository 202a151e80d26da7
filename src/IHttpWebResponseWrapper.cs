using System.Net;
using System.IO;

/// <summary>
/// Wrapper class for <see cref="HttpWebResponse"/>.
/// </summary>
/// <remarks>
/// Written for ease of mocking.
/// </remarks>
public interface IHttpWebResponseWrapper : System.IDisposable
{
    /// <summary>
    /// Gets the length of the content returned by the request.
    /// </summary>
    long ContentLength { get; }

    /// <summary>
    /// Gets the headers returned from the request.
    /// </summary>
    WebHeaderCollection Headers { get; }

    /// <summary>
    /// Gets the cookies returned by the request.
    /// </summary>
    CookieCollection Cookies { get; }

    /// <summary>
    /// Returns a <see cref="Stream"/>.
    /// </summary>
    /// <returns>A stream.</returns>
    Stream GetResponseStream();
}
