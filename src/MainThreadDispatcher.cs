/*
 * Runs queued actions from any thread inside Unity's per-frame Update on the main thread, with the
 * queue as the lock shared by Dispatch and the drain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Dispatches actions to the main thread.
///     <para>https://answers.unity.com/questions/1668717/debuglog-also-doesnt-work-in-thread.html#comment-2038384</para>
/// </summary>
public class MainThreadDispatcher : MonoBehaviour, IMainThreadDispatcher {
    private readonly Queue<Action>
        _dispatchQueue =
            new Queue<Action>();

    public void Dispatch(Action action) {
        lock (_dispatchQueue) {
            // An action already waiting is not queued twice.
            if (!_dispatchQueue.Contains(action)) _dispatchQueue.Enqueue(action);
        }
    }

    private void Update() {
        // An unlocked check skips locking on empty frames; a racing enqueue runs next frame.
        if (_dispatchQueue.Count <= 0)
            return;

        lock (_dispatchQueue) {
            // Actions run while the lock is held, so other threads' Dispatch calls wait until the
            // drain ends.
            while (_dispatchQueue.Count > 0)
                _dispatchQueue.Dequeue()?.Invoke();
        }
    }
}

public interface IMainThreadDispatcher {
    void Dispatch(Action action);
}
