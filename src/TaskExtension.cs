using System;
using System.Threading;
using System.Threading.Tasks;

public static class TaskExtension
{
    /// <summary>
    /// Throws a <see cref="TimeoutException"/> if the task does not complete within the specified timeout.
    /// </summary>
    /// <param name="customMsg"> This message will be appended to the default message. </param>
    /// <exception cref="TimeoutException"></exception>
    /// <returns>The task result</returns>
    public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int timeout, string customMsg = null)
    {
        using (var timeoutCancellationTokenSource = new CancellationTokenSource())
        {
            var cancellationToken = timeoutCancellationTokenSource.Token;

            // WhenAny also completes when the task faults or is cancelled, so those outcomes take
            // this branch rather than the timeout branch.
            if (await Task.WhenAny(task, Task.Delay(timeout, cancellationToken)) == task)
            {
                // Stops the pending delay so its timer doesn't keep running after the task has
                // finished.
                timeoutCancellationTokenSource.Cancel();
                return await task;  // Very important in order to propagate exceptions
            }
            else
            {
                string errorResponse = "The operation has timed out after " + timeout + " ms ";

                if (!string.IsNullOrEmpty(customMsg))
                    errorResponse += customMsg;

                // The original task is not cancelled here and keeps running after the exception is
                // thrown.
                throw new TimeoutException(errorResponse);
            }
        }
    }
}
