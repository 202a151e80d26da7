/*
 * Unity component that sends HTTP requests through per-request controllers, limits how many are in
 * flight, and delivers the results on the main thread. Asynchronous requests are either sent at
 * once (HIGH) or queued (MEDIUM, LOW) and released by Update each frame; each one gets an id from
 * an IdPool that holds its callback, and the response's RequestUID finds that callback again.
 * Controllers report back from worker threads, so responses, countdowns, notifications and the
 * blocked event all pass through the main-thread dispatcher. Cookies from every response are
 * merged into the shared store, and a blocking error stops all further sends.
 */
using Zenject;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;
using System.Net.Security;

[AddComponentMenu("LORREDOR/Displayer/Managers/Network manager")]
public class NetworkManager : MonoBehaviour, INetwork
{
    /// <summary>
    /// Upper bound on asynchronous requests in flight, also used as the process-wide connection
    /// limit in Awake.
    /// </summary>
    private const int MAX_HTTP_REQUESTS_AT_ONCE = 8;

    private IHttpHeadersFactory _httpHeadersFactory;
    private IHttpHeaders _commonHeaders;
    private IMainThreadDispatcher _mainThreadDispatcher;
    
    /// <summary>
    /// Incremented when a request is handed to a controller and decremented when its response is
    /// handled on the main thread.
    /// </summary>
    private int _currentWaitingHttpRequestsCount;
    /// <summary>
    /// Queue for MEDIUM requests; the second queue holds LOW ones.
    /// </summary>
    private Queue<HttpRequestToSendInfo> _priority1HttpRequestsToSend;
    private Queue<HttpRequestToSendInfo> _priority2HttpRequestsToSend;
    
    private IdPool<Action<IHttpResponse>> _onHttpRequestsAnsweredCallbacks;
    private IHttpRequestControllerFactory _requestControllerFactory;
    private ICookies _cookies;
    
    /// <summary>
    /// One-way latch: once set, this class never clears it, and every later send is dropped without
    /// a callback.
    /// </summary>
    private bool _allRequestsBlocked;

    public event Action<int, string> UpdateCountdownCallback;
    public event Action<CommonEnums.NotificationLevel, string> NotificationCallback;
    public event Action OnAllRequestsBlocked;
    
    /// <summary>
    /// Only the first call notifies; the notification and the event go through the dispatcher
    /// because this can run on a controller's worker thread.
    /// </summary>
    private void SetAllRequestsBlocked(string reason)
    {
        if (_allRequestsBlocked)
            return;

        _allRequestsBlocked = true;
        SendNotificationOnMainThread(CommonEnums.NotificationLevel.Error, reason);
        SendAllRequestsBlockedOnMainThread();
    }

    public int Priority1RequestsToSendCount => _priority1HttpRequestsToSend.Count;

    /// <summary>
    /// ServicePointManager settings are process-wide, so they apply to every HttpWebRequest in the
    /// application, not just this component's.
    /// </summary>
    public void Awake()
    {
        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
        ServicePointManager.DefaultConnectionLimit = MAX_HTTP_REQUESTS_AT_ONCE;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

        // Expect-100 : else IIS will send a 100-continue message.
        // The library thinks the request is finished. Then send the POST content.
        // The library throws a protocol violation exception because the request is finished.
        ServicePointManager.Expect100Continue = false;

        _priority1HttpRequestsToSend = new Queue<HttpRequestToSendInfo>();
        _priority2HttpRequestsToSend = new Queue<HttpRequestToSendInfo>();
        _onHttpRequestsAnsweredCallbacks = new IdPool<Action<IHttpResponse>>();
    }

    public void Update()
    {
        if (_priority1HttpRequestsToSend.Count > 0)
        {
            // MEDIUM requests may fill only 7 of the 8 slots while LOW requests are waiting, and
            // all 8 when the LOW queue is empty. Example: 6 in flight with 3 MEDIUM and 2 LOW
            // queued: one MEDIUM goes (7), the loop stops, then one LOW takes the eighth slot.
            while (_priority1HttpRequestsToSend.Count > 0 && (_currentWaitingHttpRequestsCount < MAX_HTTP_REQUESTS_AT_ONCE - 1 || (_priority2HttpRequestsToSend.Count == 0 && _currentWaitingHttpRequestsCount < MAX_HTTP_REQUESTS_AT_ONCE)))
                SendAsyncRequestInternal(_priority1HttpRequestsToSend.Dequeue());
        }

        if (_priority2HttpRequestsToSend.Count > 0 && _currentWaitingHttpRequestsCount < MAX_HTTP_REQUESTS_AT_ONCE)
        {
            // HIGH requests bypass this limit, so the count can go above 8, and then no queued
            // request leaves until it falls back.
            while (_currentWaitingHttpRequestsCount < MAX_HTTP_REQUESTS_AT_ONCE && _priority2HttpRequestsToSend.Count > 0)
                SendAsyncRequestInternal(_priority2HttpRequestsToSend.Dequeue());
        }
    }

    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // A certificate is accepted only when no SSL policy error was reported.
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    public void SetCommonHeaders(string headerName, string value)
    {
        if (string.IsNullOrEmpty(headerName))
            throw new ArgumentNullException(nameof(headerName));

        if(string.IsNullOrEmpty(value))
            throw new ArgumentNullException(nameof(value));

        // Cookies are kept out of the common headers; HttpHeaders.Setup would skip a cookie header
        // anyway.
        if (headerName.ToLower().Equals("cookie"))
            throw new Exception("Cookies should be handled separately, use method UpdateCookies");
            
        // The first call creates the header set through the factory; later calls replace the
        // values of that name, which HttpHeaders lowercases.
        if (_commonHeaders == null)
        {
            _commonHeaders = _httpHeadersFactory.Create(new Dictionary<string, List<string>>()
            {
                { headerName, new List<string>() { value } }
            });
            return;
        }

        _commonHeaders.SetHeader(headerName, value);
    }

    public void UpdateCookies(string concatenatedCookies, char separator, string originUrl)
    {
        // Example with separator ';': "a=1; b=x=y" yields a=1 and b=x=y, since names are trimmed
        // and only the first '=' splits; pieces without '=' are skipped, and every cookie gets
        // path / and the origin's host as its domain.
        var uri = new Uri(originUrl);
        var cookies = new CookieCollection();

        foreach (var cookieRaw in concatenatedCookies.Split(separator))
        {
            var cookieParts = cookieRaw.Split(new[] { '=' }, 2);
            if (cookieParts.Length != 2)
                continue;

            // An empty name, as from "=v", makes the Cookie constructor throw a CookieException.
            cookies.Add(new Cookie(cookieParts[0].Trim(), cookieParts[1], "/") { Domain = uri.Host });
        }

        _cookies.Update(cookies);
    }

    /// <summary>
    /// Zenject calls this to supply the dependencies; they must be in place before any request is
    /// sent.
    /// </summary>
    [Inject, UsedImplicitly]
    void Init(IHttpHeadersFactory httpHeadersFactory,
              IMainThreadDispatcher mainThreadDispatcher,
              IHttpRequestControllerFactory httpRequestControllerfactory,
              ICookies cookies)

    {
        _httpHeadersFactory = httpHeadersFactory;
        _mainThreadDispatcher = mainThreadDispatcher;
        _requestControllerFactory = httpRequestControllerfactory;
        _cookies = cookies;
    }

    private void SendAsyncRequestInternal(HttpRequestToSendInfo httpRequestToSendInfo)
    {
        if (_allRequestsBlocked)
            return;

        _currentWaitingHttpRequestsCount++;

        // The pool id becomes the request UID that the response carries back to
        // OnAsyncRequestAnswered.
        var requestUid = _onHttpRequestsAnsweredCallbacks.AddObject(httpRequestToSendInfo.Callback);

        // Cookies.Update swaps in a new collection instead of changing this one, so the request
        // keeps the cookie set that was current when it was created.
        var controller = _requestControllerFactory.Create(requestUid, httpRequestToSendInfo.Uri, httpRequestToSendInfo.Payload,
            httpRequestToSendInfo.MethodType, httpRequestToSendInfo.Headers, _cookies.Get);
        controller.CreateHttpDialogAsync(ReturnResponseOnMainThread, UpdateCountdownOnMainThread, SetAllRequestsBlocked, httpRequestToSendInfo.Timeout);
    }

    private void SendNotificationOnMainThread(CommonEnums.NotificationLevel level, string message)
    {
        _mainThreadDispatcher.Dispatch(() =>
        {
            NotificationCallback?.Invoke(level, message);
        });
    }

    private void SendAllRequestsBlockedOnMainThread()
    {
        _mainThreadDispatcher.Dispatch(() =>
        {
            OnAllRequestsBlocked?.Invoke();
        });
    }

    private void UpdateCountdownOnMainThread(int timeout, string message)
    {
        _mainThreadDispatcher.Dispatch(() =>
        {
            UpdateCountdownCallback?.Invoke(timeout, message);
        });
    }

    /// <summary>
    /// Cookies are merged before the callback runs, so any request the callback starts already
    /// sends them.
    /// </summary>
    private void ReturnResponseOnMainThread(IHttpResponse r)
    {
        _mainThreadDispatcher.Dispatch(() =>
        {
            _cookies.Update(r.Cookies);
            OnAsyncRequestAnswered(r);
        });
    }

    private void OnAsyncRequestAnswered(IHttpResponse response)
    {
        // Decremented even when no callback is found, which keeps the in-flight count balanced.
        _currentWaitingHttpRequestsCount--;

        var requestUid = response.RequestUID;
        var onHttpRequestAnsweredCallback = _onHttpRequestsAnsweredCallbacks.GetObjectById(requestUid);
        if (onHttpRequestAnsweredCallback != null)
        {
            _onHttpRequestsAnsweredCallbacks.RemoveObject(requestUid);
            onHttpRequestAnsweredCallback(response);
            return;
        }

        Logger.LogError("Unable to find request with UID : " + requestUid + " response callback!\n");
    }

    /// <summary>
    /// Returns the additional headers when there are no common ones, the common instance itself
    /// when there are no additional ones, and otherwise a new merged copy. The common instance is
    /// shared, so a later SetCommonHeaders call is seen by queued requests that hold it.
    /// </summary>
    private IHttpHeaders BuildRequestHeaders(IHttpHeaders additionalHeaders)
    {
        var finalHeaders = _commonHeaders;
        if (finalHeaders == null)
            return additionalHeaders;
        if (additionalHeaders != null)
            finalHeaders = _commonHeaders.Concatenate(additionalHeaders);

        return finalHeaders;
    }

    /// <summary>
    /// Send a synchroneous request to the defined URI. 
    /// Don't use synchroneous request in the main Thread in Unity Context.
    /// Use this for a few purposes, like using "the calling context" to get answer from the server.
    /// /!\ Ignore internal HttpRequestManager, which retries 3 times in case of first request failure
    /// </summary>
    public IHttpResponse SendRequest(string uri, MethodType methodType, byte[] payload = null, IHttpHeaders additionalHeaders = null)
    {
        // Returns null instead of a response once requests are blocked, so callers must check for
        // it.
        if (_allRequestsBlocked)
            return null;

        var finalHeaders = BuildRequestHeaders(additionalHeaders); // Can be null

        // UID 0 is not taken from the callback pool, because the response is returned directly
        // here.
        var requestController = _requestControllerFactory.Create(0,uri, payload, methodType, finalHeaders, _cookies.Get);
        var r = requestController.SendRequest(SetAllRequestsBlocked);
        // Response cookies are null on failure; Cookies.Update ignores a null or empty set.
        _cookies.Update(r.Cookies);
        return r;
    }

    /// <summary>
    /// Send an asynchronous request to the defined URI.
    /// Can be used in the main Thread.
    /// </summary>
    public void SendRequestAsync(string uri,
                                 Action<IHttpResponse> onHttpResponseReceived,
                                 Priority priority = Priority.MEDIUM,
                                 MethodType methodType = MethodType.GET,
                                 byte[] payload = null,
                                 long overrideRequestTimeoutMs = -1,
                                 IHttpHeaders additionalHeaders = null)
    {
        var finalHeaders = BuildRequestHeaders(additionalHeaders);

        // HIGH skips the queues and the in-flight limit; MEDIUM and LOW wait for Update.
        if (priority == Priority.HIGH)
            SendAsyncRequestInternal(new HttpRequestToSendInfo(uri, payload, onHttpResponseReceived, overrideRequestTimeoutMs, finalHeaders, methodType));
        else if (priority == Priority.MEDIUM)
            _priority1HttpRequestsToSend.Enqueue(new HttpRequestToSendInfo(uri, payload, onHttpResponseReceived, overrideRequestTimeoutMs, finalHeaders, methodType));
        else
            _priority2HttpRequestsToSend.Enqueue(new HttpRequestToSendInfo(uri, payload, onHttpResponseReceived, overrideRequestTimeoutMs, finalHeaders, methodType));
    }

    /// <summary>
    /// Holds everything needed to start one queued asynchronous request; the long timeout is passed
    /// to the controller as a float.
    /// </summary>
    public class HttpRequestToSendInfo
    {
        public string Uri;
        public byte[] Payload;
        public Action<IHttpResponse> Callback;
        public long Timeout;
        public IHttpHeaders Headers;
        public MethodType MethodType;

        public HttpRequestToSendInfo(string uri, byte[] payload, Action<IHttpResponse> callback, long timeoutMs, IHttpHeaders headers, MethodType methodType)
        {
            Uri = uri;
            Payload = payload;
            Callback = callback;
            Timeout = timeoutMs;
            Headers = headers;
            MethodType = methodType;
        }
    }
}
