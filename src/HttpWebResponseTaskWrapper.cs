using System.Net;
using System.Threading.Tasks;

public class HttpWebResponseTaskWrapper : IHttpWebResponseTaskWrapper
{
    /// <summary>
    /// The <see cref="Task{WebResponse}"/> to wrap.
    /// </summary>
    private readonly Task<WebResponse> _responseTask;

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpWebResponseTaskWrapper"/> class with the given response.
    /// </summary>
    /// <param name="response">The response task to wrap.</param>
    public HttpWebResponseTaskWrapper(Task<WebResponse> response)
    {
        _responseTask = response;
    }

    /// <inheritdoc/>
    public async Task<IHttpWebResponseWrapper> TimeoutAfter(
        int timeout,
        string customMsg = null
    )
    {
        // The cast throws InvalidCastException when the awaited response is not an
        // HttpWebResponse; any exception from the inner await passes through unchanged.
        return await Task.FromResult<IHttpWebResponseWrapper>(
            new HttpWebResponseWrapper(
                (HttpWebResponse)
                    await _responseTask.TimeoutAfter(timeout, customMsg)
            )
        );
    }
}
