/*
 * Applies a proxy and optional credentials to a wrapped web request according to Mode; Setup reads
 * the configured properties and changes only the request.
 */
using System;
using System.Net;

public class HttpProxy : IHttpProxy
{
    public HttpProxy()
    {
        // AUTO is the default, so a proxy is applied only when Url is set.
        this.Mode = ProxyMode.AUTO;
    }

    public ProxyMode Mode { get; set; }

    public string Url { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public string Domain { get; set; }

    public void Setup(IHttpWebRequestWrapper webRequest)
    {
        switch (this.Mode)
        {
            case ProxyMode.AUTO:
            default:
                if (!string.IsNullOrEmpty(this.Url))
                {
                    webRequest.Proxy = new WebProxy(new Uri(this.Url));
                }

                break;
            case ProxyMode.SYSTEM:
                webRequest.Proxy = WebRequest.GetSystemWebProxy();
                // Default credentials go on the request, not on the proxy as in MANUAL.
                webRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                break;
            case ProxyMode.MANUAL:
                // Url is unchecked here, so null or empty makes the Uri constructor throw.
                webRequest.Proxy = new WebProxy(new Uri(this.Url));
                // Credentials need both name and password; otherwise the proxy has none.
                if (!string.IsNullOrEmpty(this.Username) && !string.IsNullOrEmpty(this.Password))
                {
                    if (!string.IsNullOrEmpty(this.Domain))
                    {
                        webRequest.Proxy.Credentials = new NetworkCredential(this.Username, this.Password, this.Domain);
                    }
                    else
                    {
                        webRequest.Proxy.Credentials = new NetworkCredential(this.Username, this.Password);
                    }
                }

                break;
        }
    }
}
