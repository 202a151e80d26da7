/*
 * Posts XML credentials, URL-encoded as a form field, to a login endpoint synchronously, checks
 * the XML reply for a success flag, and passes the response's cookies to the callback as one
 * string. An unparseable reply, a false or missing flag, or a reply with no cookies throws instead
 * of calling the callback.
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

/// <summary>
/// Retrieves cookie from auth endpoint. Cookie used for authentication with all requests going forward.
/// </summary>
public class CookieRequester : IAuthRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    
    private CookieRequester(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    /// <summary>
    /// Request auth cookie and return cookie data in callback
    /// </summary>
    /// <param name="cookieCallback">Callback returns string of cookie data in the form of cookieKey1=cookieValue1;cookieKey2=cookieValue2</param>
    public void RequestAuthentication(string username, string password, Action<string> cookieCallback)
    {
        if (cookieCallback == null)
            throw new ArgumentNullException(nameof(cookieCallback));

        // Credentials are XML-escaped first and then the whole list is percent-encoded, so a user
        // "a&b" becomes "a&amp;b" inside the XML before URI escaping.
        string authString =
            $"parameters={Uri.EscapeDataString($"<list><login>{SecurityElement.Escape(username)}</login><pwd>{SecurityElement.Escape(password)}</pwd></list>")}&_format=xml";

        var response = _network.SendRequest($"{_api.Url}/data/auth/login", MethodType.POST,
            Encoding.UTF8.GetBytes(authString));
        string responseTxt = response.Text;
        
        // Process Response
        if (!IsLoginSuccess(responseTxt))
        {
            Logger.LogError($"Login failed, response:\n{responseTxt}");
            throw new Exception("Authentication fail");
        }
        cookieCallback(GetAuthCookie(response));
    }

    private bool IsLoginSuccess(string responseTxt)
    {
        if (string.IsNullOrEmpty(responseTxt))
            return false;

        string nodeValue = GetSingleNodeValueOnXml(responseTxt, "security_auth_result/success");
        // Null from a missing node or an unparseable reply counts as failure, while "True" and
        // "TRUE" both pass after lowercasing.
        return nodeValue?.ToLower() == "true";
    }

    private string GetSingleNodeValueOnXml(string xml, string nodeName)
    {
        var doc = new XmlDocument();
        // With no resolver, the parser does not fetch external resources that the reply refers to.
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Logger.LogError($"Could not load response xml {ex}");
            return null;
        }

        var node = doc.SelectSingleNode(nodeName);
        return node?.InnerText;
    }

    private string GetAuthCookie(IHttpResponse response)
    {
        if (response.Cookies == null || response.Cookies.Count == 0)
            throw new Exception("No cookies retrieved in response!");

        string cookieStr = "";
        // Each cookie ends with a semicolon, so sid=1 and lang=en give "sid=1;lang=en;".
        foreach (Cookie cookie in response.Cookies)
            cookieStr += $"{cookie.Name}={cookie.Value};";
            
        return cookieStr;
    }
}
