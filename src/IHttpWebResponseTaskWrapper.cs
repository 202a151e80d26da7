using System.Threading.Tasks;

/// <summary>
/// Wrapper interface for <see cref="Task{WebResponse}"/>
/// </summary>
public interface IHttpWebResponseTaskWrapper
{
    /// <summary>
    /// Adds a timeout to the task. If the task does not complete within the timeout, throw a TimeoutException.
    /// </summary>
    /// <param name="timeout">The duration to wait for the task to complete (in millis).</param>
    /// <param name="customMsg">Custom message to include in the exception.</param>
    /// <returns>Task that wraps the <see cref="HttpWebResponse"/> from the original task.</returns>
    Task<IHttpWebResponseWrapper> TimeoutAfter(
        int timeout,
        string customMsg = null
    );
}
