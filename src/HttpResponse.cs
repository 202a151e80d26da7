/*
 * Holds the result of one request: status, URI, request id, cookies, headers and raw body bytes,
 * with the body also readable as UTF-8 text or as a Unity texture. Failure responses built by the
 * controller carry null headers, cookies and bytes.
 */
using System;
using System.Net;
using System.Text;
using Zenject;
using UnityEngine;

public class HttpResponse : IHttpResponse
{
    public string RequestURI { get; }
    public int RequestUID { get; }
    public CookieCollection Cookies { get; }
    public bool StatusDone { get; }
    public byte[] Bytes { get; }

    public string[] AllHeadersKeys => _headers.AllKeys;
    public string[] GetHeaderValues(string headerKey) => _headers.GetValues(headerKey);

    private readonly WebHeaderCollection _headers;

    /// <summary>
    /// The text is decoded again on every access and is null when there is no body.
    /// </summary>
    public string Text
    {
        get
        {
            string responseText = null;

            if (Bytes != null)
                responseText = Encoding.UTF8.GetString(Bytes, 0, Bytes.Length);

            return responseText;
        }
    }

    public Texture2D Texture
    {
        get
        {
            try
            {
                if (Bytes != null)
                {
                    // The 4x4 size is only a starting value; LoadImage resizes the texture to
                    // match the decoded image.
                    var texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                    texture.LoadImage(Bytes);
                    try
                    {
                        // A URI that does not parse as a path only leaves the texture without a
                        // name.
                        texture.name = System.IO.Path.GetFileNameWithoutExtension(RequestURI);
                    }
                    catch (Exception) { }

                    return texture;
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Log("Error while generating Texture2D from response " + e.Message);
                return null;
            }
        }
    }

    public HttpResponse(int requestUid, WebHeaderCollection headers, CookieCollection cookies, bool requestStatus, string requestUri, byte[] bytes)
    {
        Cookies = cookies;
        RequestUID = requestUid;
        _headers = headers;
        StatusDone = requestStatus;
        RequestURI = requestUri;
        Bytes = bytes;
    }
}
