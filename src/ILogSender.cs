/*
 * Queues log batches or sends them, blocking or with a completion callback.
 */
using System;
using System.Collections.Generic;

public interface ILogSender<T>
{
    void Enqueue(List<T> logs);
    bool Send(List<T> logs);
    void SendAsync(List<T> logs, Action<bool> onDone);
}
