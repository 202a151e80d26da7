using System;
using System.Net;
using System.IO;

public class HttpWebResponseWrapper : IHttpWebResponseWrapper
{
    /// <summary>
    /// The <see cref="HttpWebResponse"/> to wrap.
    /// </summary>
    private HttpWebResponse _response;

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpWebResponseWrapper"/> class with the given response.
    /// </summary>
    /// <param name="response">The response to wrap.</param>
    public HttpWebResponseWrapper(HttpWebResponse response)
    {
        // There is no null check here, so a null response fails only later, on first member
        // access.
        _response = response;
    }

    /// <inheritdoc/>
    public long ContentLength
    {
        get { return _response.ContentLength; }
    }

    /// <inheritdoc/>
    public WebHeaderCollection Headers
    {
        get { return _response.Headers; }
    }

    /// <inheritdoc/>
    public CookieCollection Cookies
    {
        get { return _response.Cookies; }
    }

    /// <inheritdoc/>
    public Stream GetResponseStream()
    {
        return _response.GetResponseStream();
    }

    /// <summary>
    /// Disposes of the managed and unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the managed resources.
    /// </summary>
    /// <param name="disposing">Whether to dispose the managed resources.</param>
    private void Dispose(bool disposing)
    {
        // Only the public Dispose calls this, always passing true.
        if (disposing)
        {
            if (_response != null)
            {
                ((IDisposable)_response).Dispose();
                // Clearing the field makes a repeated Dispose a no-op; any member used afterwards
                // dereferences null and throws NullReferenceException.
                _response = null;
            }
        }
    }
}
