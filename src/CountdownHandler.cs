/*
 * Counts down whole seconds on a background thread and, at zero, hands the callback the stored
 * message with the last raised count. Start launches that thread once, and Update can only raise
 * the remaining seconds.
 */
using System;
using System.Threading;

public class CountdownHandler
{
    private CountdownEndCallback _callback;
    private Thread _thread;
    private int _secondsCount;
    private int _latestSecondsCountUpdate;
    private string _message;

    public void Start(int secondsCount, CountdownEndCallback countdownEndCallback)
    {
        if (_thread != null)
        {
            throw new Exception("Timeout thread already started");
        }

        if (secondsCount <= 0)
        {
            throw new Exception("CountdownHandler can't be created with secondsCount <= 0");
        }

        _callback = countdownEndCallback ?? throw new ArgumentNullException(nameof(countdownEndCallback));
        _secondsCount = secondsCount;

        _thread = new Thread(CountdownThread) { IsBackground = true };
        _thread.Start();
    }

    public void Update(int secondsCount, string message)
    {
        // Only a larger count is taken: with 3 seconds left, Update(10, m) resets the countdown to
        // 10, while Update(2, m) is ignored.
        if (secondsCount > _secondsCount)
        {
            _message = message;
            _secondsCount = secondsCount;
            _latestSecondsCountUpdate = secondsCount;
        }
    }

    private void CountdownThread()
    {
        while (_secondsCount > 0)
        {
            Thread.Sleep(1000);
            _secondsCount--;
        }

        // Without any Update call, the message is null and the count 0, giving "( 0s )".
        _callback?.Invoke(_message + "( " + _latestSecondsCountUpdate + "s )");

        // Clearing the thread lets Start run again.
        _thread = null;
    }

    public delegate void CountdownEndCallback(string message);
}
