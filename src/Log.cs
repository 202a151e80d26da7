/// <summary>
/// Log entry with fixed level, message and trace; only Occurences can change after construction.
/// </summary>
public class Log : ILog
{
    /// <summary>
    /// Starts at one because the entry itself counts as an occurrence.
    /// </summary>
    public int Occurences { get; set; } = 1;

    private Log(LogLevel level, string message, string stackTrace)
    {
        Level = level;
        Message = message;
        StackTrace = stackTrace;
    }

    public LogLevel Level { get; }
    public string Message { get; }
    public string StackTrace { get; }
}
