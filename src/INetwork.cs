/*
 * Public surface for sending HTTP requests, either blocking or queued with a callback, for
 * managing headers shared by all requests and cookies, and for raising countdown, notification and
 * blocked events.
 */
using System;

public interface INetwork
{
    IHttpResponse SendRequest(string uri,
                              MethodType methodType,
                              byte[] postData = null,
                              IHttpHeaders additionalHeaders = null);

    /// <summary>
    /// Priority decides whether the request is sent at once or queued; an overrideRequestTimeoutMs
    /// of zero or less keeps the default timeouts.
    /// </summary>
    void SendRequestAsync(string uri,
                          Action<IHttpResponse> onHttpResponseReceived,
                          Priority priority = Priority.MEDIUM,
                          MethodType methodType = MethodType.GET,
                          byte[] postData = null,
                          long overrideRequestTimeoutMs = -1,
                          IHttpHeaders additionalHeaders = null);

    void SetCommonHeaders(string headerName, string value);
    void UpdateCookies(string concatenatedCookies, char separator, string originUrl);
    int Priority1RequestsToSendCount { get; }
    event Action<int, string> UpdateCountdownCallback;
    event Action<CommonEnums.NotificationLevel, string> NotificationCallback;
    event Action OnAllRequestsBlocked;
}

public enum MethodType
{
    GET,
    POST,
    DELETE
}

public enum Priority
{
    HIGH,
    MEDIUM,
    LOW
}
