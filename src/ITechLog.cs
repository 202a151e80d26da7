/// <summary>
/// Technical log entry: level, message and stack trace.
/// </summary>
public interface ITechLog
{
   	LogLevel Level { get; }
	string Message { get; }
	string StackTrace { get; }
}
