/*
 * Sends one HTTP request with retries and hands the result back as an HttpResponse.
 * CreateHttpDialogAsync moves the work to a thread-pool thread, where a loop calls
 * SendRequestAsyncInternal up to _maxTryRequestCount times; each attempt rebuilds the request in
 * InitWebRequest, waits for the response and reads the body under timeouts. Failures go through
 * HandleException, which changes the shared attempt count, attempt limit and delay to stop retries
 * early, extend them for 503, or report a blocking error. SendRequest makes a single blocking
 * attempt instead.
 */
using System.Collections.Generic;
using System.Net;
using Zenject;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using System;

public class HttpRequestController : IHttpRequestController
{
    /// <summary>
    /// Set by a completed read and cleared at each new attempt and on any exception; the retry loop
    /// stops once it is true.
    /// </summary>
    private bool _requestSuccess = false;
    private readonly int _requestUID;
    private readonly string _uri;
    private readonly byte[] _payload;
    private IHttpWebRequestWrapper _request;
    private HttpResponse _response;
    /// <summary>
    /// Both timeouts default to 30 s and are overwritten together by a positive timeoutMs passed to
    /// CreateHttpDialogAsync.
    /// </summary>
    private int _getResponseTimeoutMs = 30 * 1000;
    private int _readAsyncMinimalTimeoutMs = 30 * 1000;
    /// <summary>
    /// Lowest assumed download speed in bytes per second; CalculateTimeout uses it to stretch the
    /// read timeout for large bodies.
    /// </summary>
    private const int MIN_SPEED_IN_BPS = 6400;
    /// <summary>
    /// Starts at 1; HandleException may set it to _maxTryRequestCount so that the loop's next
    /// increment ends the retries.
    /// </summary>
    private int _attemptCount = 1;
    private int _maxTryRequestCount = 3;
    /// <summary>
    /// Zero except after a 503, which sets it to 1000 ms; it is reset at the start of every
    /// HandleException call.
    /// </summary>
    private int _retryDelayMs = 0;

    private readonly IHttpProxy _httpProxy;
    private readonly IHttpHeaders _headers;
    private readonly MethodType _methodType;

    private readonly HttpWebRequestFactory _httpWebRequestFactory;
    private readonly CookieCollection _cookies;
    private Action<string> _onBlockingErrorReceived;


    /// <summary>
    /// Status codes for which another attempt is not made: receiving one of them ends the retry
    /// loop in HandleException.
    /// </summary>
    private readonly List<int> _permanentErrorCodes = new List<int>() { 400, 401, 402, 403, 404, 405, 406, 407, 409, 410, 411, 412, 413, 414, 415, 416, 417, 426, 500, 501, 505, 422 };

    private HttpRequestController(int requestUid, string uri, byte[] payload, MethodType methodType, IHttpHeaders headers, CookieCollection cookies, IHttpProxy proxy, HttpWebRequestFactory httpwebRequestFactory)
    {
        _requestUID = requestUid;
        _requestSuccess = false;
        _uri = uri;
        _payload = payload;
        _httpProxy = proxy;
        _headers = headers;
        _methodType = methodType;
        _httpWebRequestFactory = httpwebRequestFactory;
        _cookies = cookies;
    }

    /// <summary>
    /// Runs at the start of every attempt, so each retry gets a new request object with cookies,
    /// proxy, headers and method applied, and for POST the body is written here, before the
    /// response is awaited.
    /// </summary>
    private void InitWebRequest()
    {
        _request = _httpWebRequestFactory.Create(_uri);
        _requestSuccess = false;

        //Set cookies
        _request.CookieContainer = new CookieContainer();
        // Each attempt gets a new container filled from the same cookie collection that was passed
        // in when the controller was created.
        _request.CookieContainer.Add(_cookies);

        //Set proxy
        _httpProxy?.Setup(_request);

        //Set Headers
        _headers?.Setup(_request);

        Logger.Log("Sending request with " + _request.CookieContainer.Count + " cookies and " + _request.Headers.Count + " headers", Logger.DebugMask.NETWORK);

        switch (_methodType)
        {
            case MethodType.DELETE:
                _request.Method = "DELETE";
                break;
            case MethodType.POST:
                {
                    _request.Method = "POST";
                    // A null or empty payload sends a POST with no body and no ContentLength set
                    // here.
                    if (_payload != null && _payload.Length > 0)
                    {
                        _request.ContentLength = _payload.Length;
                        using (var stream = _request.GetRequestStream())
                        {
                            stream.Write(_payload, 0, _payload.Length);
                            stream.Close();
                        }
                    }
                    break;
                }
            case MethodType.GET:
                _request.Method = "GET";
                break;
        }
    }

    /// <summary>
    /// Checks the callbacks, applies the optional timeout and returns at once; the response is
    /// delivered later to onHttpResponseReceived from the background work, not on the calling
    /// thread.
    /// </summary>
    public void CreateHttpDialogAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMs)
    {
        if (onHttpResponseReceived == null)
            throw new ArgumentNullException(nameof(onHttpResponseReceived));
        
        _onBlockingErrorReceived = onBlockingErrorReceived ?? throw new ArgumentNullException(nameof(onBlockingErrorReceived));

        // Zero or less, such as the -1 default NetworkManager passes on, keeps the 30 s defaults;
        // the float is truncated to whole milliseconds.
        if (timeoutMs > 0)
            _getResponseTimeoutMs = _readAsyncMinimalTimeoutMs = (int)timeoutMs;

        ThreadPool.QueueUserWorkItem((x) =>
        {
            CreateHttpDialogAsyncInternal(onHttpResponseReceived, onUpdateCountdown);
        });
    }

    private async Task CreateHttpDialogAsyncInternal(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown)
    {
        // Example: a 500 response sets _attemptCount to 3, the increment makes it 4 and the loop
        // ends after one try; a failure with no response at all retries immediately, up to three
        // tries.
        while (_attemptCount <= _maxTryRequestCount)
        {
            await SendRequestAsyncInternal(onUpdateCountdown);
            if (_requestSuccess)
                break;

            _attemptCount++;

            if (_attemptCount <= _maxTryRequestCount)
            {
                await Task.Delay(_retryDelayMs);
                Logger.Log("Attempt #" + _attemptCount + " - HttpRequestController id " + _requestUID + " after " + _retryDelayMs + " ms");
            }
        }
        
        // Unable to get a more details about the response when _requestSuccess==false
        var answer = _response ?? new HttpResponse(_requestUID, null, null, _requestSuccess, _uri, null);
        onHttpResponseReceived?.Invoke(answer);
    }

    private async Task SendRequestAsyncInternal(Action<int, string> onUpdateCountdown)
    {
        try
        {
            InitWebRequest();

            Logger.Log("Sending request " + _requestUID + ": " + _uri, Logger.DebugMask.GENERAL);

            //Need to add a custom timeout for GetResponseAsync. Not needed anymore for iOS TLS issues.
            //Note : seems like we have anyway a timeout of 30s default value on this function.
            var getResponseTask = _request.GetResponseAsync();
            // The countdown is the wait limit in seconds plus a 10 s margin, e.g. 30000 ms gives
            // 40.
            onUpdateCountdown?.Invoke(_getResponseTimeoutMs / 1000 + 10, "From GetResponse() " + _uri);

            // Min time to read the response, can be increased with another formula hereunder (speed must be at least 50kB's)
            using (var response = await getResponseTask.TimeoutAfter(_getResponseTimeoutMs, "(Get response)"))
            {
                using (var stream = response.GetResponseStream())
                {
                    //If a response hasn't been received after this wait time, a timeout exception is thrown
                    var readTimeout = CalculateTimeout(response, _readAsyncMinimalTimeoutMs);
                    onUpdateCountdown?.Invoke(readTimeout / 1000 + 10, "From ReadAsync() " + _uri);
                    var readTask = ReadFullyAsync(stream);
                    var read = await readTask.TimeoutAfter(readTimeout, "(Read async)");
                    Logger.Log(readTask.Id + ": ReadTimeout set to " + readTimeout + ", from ContentLength " + response.ContentLength + ", request " + _requestUID + ", total bytes " + read.Length + ", at " + DateTime.Now.ToString("hh:mm:ss"), Logger.DebugMask.GENERAL);
                    // Success is recorded before the disconnect check below; if that check throws,
                    // HandleException clears it again.
                    _requestSuccess = true;
                    _response = new HttpResponse(_requestUID, response.Headers, response.Cookies, _requestSuccess, _uri, read);

                    // A body containing this marker is treated as an ended session: the response
                    // is discarded and the exception takes the blocking-error path in
                    // HandleException.
                    if (_response.Text.Contains("<status_disconnected"))
                    {
                        var textPreview = _response.Text;
                        _response = null;
                        throw new CustomUnauthorizedException(textPreview);
                    }
                }
            }

            Logger.Log("Request DONE: id " + _requestUID, Logger.DebugMask.GENERAL);
        }
        catch (Exception ex)
        {
            HandleException(ex);

            Logger.LogError("HttpRequestController::SendRequestAsyncInternal " + _requestUID + " : " + _uri + " " + _methodType + " FAILED! " + ex + "\n");
        }
    }

    /// <summary>
    /// Scales the read timeout with the announced body size at MIN_SPEED_IN_BPS and never goes
    /// below minimalTimeout. Example: ContentLength 1,280,000 gives 200 s, so 200000 ms; an unknown
    /// length of -1, or anything under 6400 bytes, gives 0 and falls back to the minimum.
    /// </summary>
    private int CalculateTimeout(IHttpWebResponseWrapper response, int minimalTimeout)
    {
        int timeout = (int)(response.ContentLength / MIN_SPEED_IN_BPS);
        timeout *= 1000;
        if (timeout < minimalTimeout)
            timeout = minimalTimeout;
        return timeout;
    }

    /// <summary>
    /// Asynchronous read of a stream
    /// </summary>
    /// <param name="stream">Stream resulting of request</param>
    /// <returns>Array of bytes of the stream </returns>
    private async Task<byte[]> ReadFullyAsync(Stream stream)
    {
        // Reads in 1 MiB chunks into a growing memory stream until ReadAsync returns zero bytes,
        // which marks the end of the stream.
        var buffer = new byte[1024 * 1024];
        using (var ms = new MemoryStream())
        {
            while (true)
            {
                int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return ms.ToArray();
                }

                ms.Write(buffer, 0, read);
            }
        }
    }

    /// <summary>
    /// Runs for every failed attempt and steers the retry loop through shared fields instead of a
    /// return value; it also reports blocking errors through _onBlockingErrorReceived.
    /// </summary>
    private void HandleException(Exception e)
    {
        _requestSuccess = false;
        _retryDelayMs = 0;

        if (e is WebException webException)
        {
            if (webException.Status == WebExceptionStatus.SendFailure)
            {
                Logger.LogError("This error is due to our CDN certificate which is not supported by Mono.");
                Logger.LogError("SendFailure error");
            }

            // Without a response there is no status code, so the failure counts as an ordinary
            // attempt and the loop may try again.
            if (webException.Response == null)
            {
                Logger.LogError("Response is unavailable");
                return;
            }

            var code = ((HttpWebResponse)webException.Response).StatusCode;
            webException.Response.Close();

            if (_permanentErrorCodes.Contains((int)code))
            {
                Logger.Log("Http error code = " + code + " (" + ((int)code) + ")", Logger.DebugMask.GENERAL);
                // Pushes the loop's next increment past the limit, so no further attempt is made.
                _attemptCount = _maxTryRequestCount;

                if ((int)code == 401)
                {
                    Logger.LogError("Received response status " + code + ". All subsequent requests will be blocked!");
                    _onBlockingErrorReceived("guideline.3d.notification.sessionExpired");
                }
            }
            else if ((int)code == 503)
            {
                // A 503 retries after 1 s, up to 10 attempts in all; the blocking error fires only
                // when the tenth attempt also gets a 503.
                _retryDelayMs = 1000;
                _maxTryRequestCount = 10;
                if (_attemptCount == _maxTryRequestCount)
                {
                    Logger.LogError("Received response status " + code + ". All subsequent requests will be blocked!");
                    _onBlockingErrorReceived($"LORREDOR Display 3D is in maintenance for a short time. Please retry later (Code {code})");
                }
            }
            else if (_attemptCount == _maxTryRequestCount)
            {
                Logger.LogError("An error occured during HTTP request( " + ((int)code) + " ).");
            }
        }
        else if (e is CustomUnauthorizedException)
        {
            Logger.LogError($"Received status disconnected response {e.Message}. All subsequent requests will be blocked!");
            // Ends the retries in the same way as a permanent error code.
            _attemptCount = _maxTryRequestCount;
            _onBlockingErrorReceived("guideline.3d.notification.sessionExpired");
        }
        else if (e is TimeoutException)
        {
            _request.Abort();
            Logger.LogError("HttpRequestController::OnRequestDone " + _requestUID + " : " + _uri + " FAILED!\n");
        }
    }

    private class CustomUnauthorizedException : Exception
    {
        public CustomUnauthorizedException(string message) : base(message) { }
    }

    private enum HttpStatusCodeAdditional
    {
        UNPROCESSABLE_ENTITY = 422
    };

    /// <summary>
    /// Makes one attempt on a pool thread and blocks the caller until it finishes, with no retry
    /// loop and no countdown; on failure it returns a response with StatusDone false.
    /// </summary>
    public IHttpResponse SendRequest(Action<string> onBlockingErrorReceived)
    {
        Logger.Log("Sending rest http request : " + _uri + "\n", Logger.DebugMask.NETWORK);

        _onBlockingErrorReceived = onBlockingErrorReceived ?? throw new ArgumentNullException(nameof(onBlockingErrorReceived));

        // BLOCKING!!
        Task.Run(() => SendRequestAsyncInternal(null)).Wait();

        // Unable to get a more details about the response when _requestSuccess==false
        return _response == null
            ? new HttpResponse(_requestUID, null, null, _requestSuccess, _uri, null)
            : _response;
    }
}
