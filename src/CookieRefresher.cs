/*
 * Checks with the server whether the login session is still valid and raises OnSessionExpired when
 * it answers false. KeepAlive is meant to be called repeatedly. It sends at most one check per
 * 120-second window, and the asynchronous response is read as XML for a boolean item.
 */
using System;
using System.Xml;

public class CookieRefresher : IAuthRefresher
{
    private readonly INetwork _network;
    private readonly ITimeUtils _timeUtils;
    private readonly API _api;

    private const int _minWaitTimeBetweenTwoRefresh = 120; //seconds
    private float _lastRefreshTime;

    public event Action OnSessionExpired;

    private CookieRefresher(INetwork network, API api, ITimeUtils timeUtils) {
        _network = network;
        _api = api;
        _timeUtils = timeUtils;

        // The clock starts at construction, so the first check waits a full window after creation.
        _lastRefreshTime = _timeUtils.RealTimeSinceStartup;
    }

    public void KeepAlive() {
        if (NeedToCheckCookieValidity(_minWaitTimeBetweenTwoRefresh)) {
            _network.SendRequestAsync(_api.Url + "/data/auth/isloggedin", OnCheckValidityResponseReceived);
        }
    }

    private void OnCheckValidityResponseReceived(IHttpResponse response) {
        string textToFind;

        if (response.StatusDone) {
            XmlDocument document = new XmlDocument();
            // Clearing the resolver stops the parser from fetching external DTDs or entities that
            // the response refers to.
            document.XmlResolver = null;
            document.LoadXml(response.Text);

            if (JTools.GetXmlValue(document, "item,type=bool", out textToFind)) {
                if (textToFind.ToLower().Equals("false")) {
                    Logger.LogWarning("OnTryRefreshResponseReceived: Disconnected from server");
                    OnSessionExpired?.Invoke();
                }
            }
            else
                Logger.LogError($"Unable to find element : <item type=\"bool\"> from request {response.RequestURI}");
        }
        else
            Logger.LogError($"Error requesting : {response.RequestURI}\n");
    }

    private bool NeedToCheckCookieValidity(int timeThresholdInSecond) {
        // Example: with the last check at 10s, a call at 125s gives 115, which is not above 120,
        // so false; a call at 131s gives true and moves the timestamp to 131, before any response
        // arrives.
        bool result = _timeUtils.RealTimeSinceStartup - _lastRefreshTime > timeThresholdInSecond;

        if (result) {
            _lastRefreshTime = _timeUtils.RealTimeSinceStartup;
        }

        return result;
    }
}
