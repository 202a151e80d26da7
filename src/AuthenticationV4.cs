/*
 * Logs in by handing form-encoded credentials to an injected requester, optionally merging an
 * impersonated email into the user name, and logs out by calling a logout endpoint. The requester
 * is resolved lazily on first login, and its result goes straight to the caller's callback.
 */
using System;
using Zenject;

public class AuthenticationV4 : IAuthentication
{
    private readonly LazyInject<IAuthRequester> _cookieRequester;
    private readonly INetwork _network;
    private readonly API _api;

    private AuthenticationV4(INetwork network, LazyInject<IAuthRequester> cookieRequester, API api)
    {
        _network = network;
        _cookieRequester = cookieRequester;
        _api = api;
    }

    public void LogIn(string instanceName, string userEmail, string password, Action<string> onLoginComplete, string usurpedUserEmail = "")
    {
        if (onLoginComplete == null)
            throw new ArgumentNullException(nameof(onLoginComplete));

        _network.SetCommonHeaders("Content-Type", "application/x-www-form-urlencoded");
        if (!string.IsNullOrEmpty(usurpedUserEmail))
            userEmail = $"{userEmail}:{usurpedUserEmail}";

        // Send request to retrieve the auth cookie
        _cookieRequester.Value.RequestAuthentication(userEmail, password, onLoginComplete);
    }

    public void LogOut(Action onDone)
    {
        _network.SendRequestAsync($"{_api.Url}/data/auth/logout", r => onDone?.Invoke());
    }
}
