/*
 * Contract for running one request either in the background with callbacks, or blocking until its
 * response arrives.
 */
using System;

public interface IHttpRequestController
{
    void CreateHttpDialogAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMS);
    IHttpResponse SendRequest(Action<string> onBlockingErrorReceived);
}
