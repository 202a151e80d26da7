/*
 * Obtains a token by sending Basic credentials to a token endpoint synchronously and parsing the
 * JSON reply for a token field. The Basic header is set with SetCommonHeaders before the POST, not
 * passed with the request itself. If no token is found, the reply is logged and an exception is
 * thrown instead of calling the callback.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Used for Json Web Token authentication setup.
/// https://en.wikipedia.org/wiki/JSON_Web_Token
/// </summary>
public class TokenRequester : IAuthRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    
    private TokenRequester(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    /// <summary>
    /// Request auth token and return token data in callback
    /// </summary>
    public void RequestAuthentication(string username, string password, Action<string> tokenCallback)
    {
        if (tokenCallback == null)
            throw new ArgumentNullException(nameof(tokenCallback));

        // The user and password are joined by a colon, so "a" and "b" encode to "YTpi".
        string data = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
        _network.SetCommonHeaders("Authorization", "Basic " + data);
        
        // Retrieve response and parse token
        var response = _network.SendRequest($"{_api.Url}/auth/token", MethodType.POST);
        string responseTxt = response.Text;
        
        if (!TryGetAuthToken(responseTxt, out string token))
        {
            Logger.LogError($"Login failed, response:\n{responseTxt}");
            throw new Exception("Authentication fail");
        }
        
        tokenCallback(token);
    }

    private bool TryGetAuthToken(string responseTxt, out string token)
    {
        token = string.Empty;
        var response = JsonUtility.FromJson<AuthResponse>(responseTxt);

        // A reply with no token field, or an empty one, is treated as a failed login.
        if (response == null || String.IsNullOrEmpty(response.token))
            return false;
        
        token = response.token;
        return true;
    }
    
    [Serializable]
    private class AuthResponse
    {
        public string token;
    }
}
