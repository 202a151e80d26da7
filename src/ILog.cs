/// <summary>
/// Log entry data: severity, text, stack trace and a settable repeat count.
/// </summary>
public interface ILog
{
    LogLevel Level { get; }
    string Message { get; }
    string StackTrace { get; }
    int Occurences { get; set; }
}

public enum LogLevel
{
    INFO = 6,
    WARN = 4,
    ERROR = 3,
    CRITICAL = 2,
}
