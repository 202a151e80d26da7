/*
 * Logs in through an injected token requester, then stores the returned token as a Bearer
 * Authorization common header before handing the token to the caller. The caller's callback is
 * kept in a field between these two steps, so a second LogIn before the first completes replaces
 * it. Logout sends a high-priority DELETE to the token endpoint.
 */
using System;
using Zenject;

public class AuthenticationV5 : IAuthentication
{
    private Action<string> _onLoginComplete;
    private readonly LazyInject<IAuthRequester> _tokenRequester;
    private readonly INetwork _network;
    private readonly API _api;

    private AuthenticationV5(INetwork network, LazyInject<IAuthRequester> tokenRequester, API api)
    {
        _network = network;
        _tokenRequester = tokenRequester;
        _api = api;
    }

    public void LogIn(string instanceName, string userEmail, string password, Action<string> onLoginComplete, string usurpedUserEmail = null)
    {
        _onLoginComplete = onLoginComplete ?? throw new ArgumentNullException(nameof(onLoginComplete));

        // The instance header, and the usurped-email header when one is given, are set before the
        // token request goes out.
        _network.SetCommonHeaders("X-LORREDOR-INSTANCE", instanceName);
        if (!string.IsNullOrEmpty(usurpedUserEmail))
        {
            _network.SetCommonHeaders("X-LORREDOR-USURPEDEMAIL", usurpedUserEmail);
        }

        _tokenRequester.Value.RequestAuthentication(userEmail, password, OnTokenReceived);
    }

    public void LogOut(Action onDone)
    {
        _network.SendRequestAsync($"{_api.Url}/auth/token", r => onDone?.Invoke(), Priority.HIGH, MethodType.DELETE);
    }
    
    private void OnTokenReceived(string token)
    {
        _network.SetCommonHeaders("Authorization", $"Bearer {token}");
        
        // The header is set first so any request the callback makes already carries the token.
        _onLoginComplete(token);
    }
}
