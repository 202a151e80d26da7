/*
 * Keeps a token-based session alive by renewing the token before it expires. Each KeepAlive call
 * compares the token's expiration time with the current Unix time. A past expiration raises
 * OnSessionExpired, an expiration within the next hour sends an asynchronous POST to the refresh
 * endpoint, and otherwise nothing happens. A successful response is parsed as JSON, stored in the
 * token and copied into the network's common Authorization header, so later requests carry it.
 */
using System;
using UnityEngine;

public class TokenRefresher : IAuthRefresher {
    private readonly INetwork _network;
    private readonly ITimeUtils _timeUtils;
    private readonly IToken _token;
    private readonly API _api;
    
    private const int _timeThresholdInSecond = 3600;

    public event Action OnSessionExpired;

    private TokenRefresher(INetwork network, IToken authenticationKey, API api, ITimeUtils timeUtils) {
        _network = network;
        _token = authenticationKey;
        _api = api;
        _timeUtils = timeUtils;
    }

    public void KeepAlive() {
        // Expiry is checked first, so an expired token is reported rather than refreshed.
        if (IsSessionExpired()) {
            OnSessionExpired?.Invoke();
            return;
        }

        if (!NeedToRefreshToken())
            return;

        RefreshToken();
    }

    private void RefreshToken() {
        var url = $"{_api.Url}/auth/token/refresh";
        _network.SendRequestAsync(url, OnTokenRefresherResponse, methodType: MethodType.POST);
    }

    private void OnTokenRefresherResponse(IHttpResponse response) {
        if (response.StatusDone) {
            if (TryGetAuthToken(response.Text, out string token)) {
                _token.Set(token);
                _network.SetCommonHeaders("Authorization", $"Bearer {_token.Content}");
            }
            else
                Logger.LogError($"No token found in response:\n{response.Text}");
        }
        else
            Logger.LogError($"Error requesting {response.RequestURI}");
    }

    private bool IsSessionExpired() {
        long nowUnix = _timeUtils.GetUnixTime();
        if (_token.ExpirationTime < nowUnix) {
            return true;
        }
        return false;
    }

    private bool NeedToRefreshToken() {
        long nowUnix = _timeUtils.GetUnixTime();

        // Example: now 1000 and expiration 4000 gives 4000 > 4600, which is false, so a refresh is
        // due; an expiration of 5000 skips it.
        if (_token.ExpirationTime > nowUnix + _timeThresholdInSecond) {
            return false;
        }

        return true;
    }


    private bool TryGetAuthToken(string responseTxt, out string token) {
        token = string.Empty;

        AuthResponse responseParsed = null;
        try {
            responseParsed = JsonUtility.FromJson<AuthResponse>(responseTxt);
        }
        catch (Exception) {
            // A parse failure leaves responseParsed null, so the method returns false and the
            // caller logs the response body.
            Logger.LogError("Could not parse the response");
        }

        if (responseParsed == null || string.IsNullOrEmpty(responseParsed.token))
            return false;

        token = responseParsed.token;
        return true;
    }

    #region Internal class

    [Serializable]
    private class AuthResponse {
        public string token;
    }

    #endregion
}
