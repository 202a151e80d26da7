/*
 * Wraps a log entry for JSON output, copying its level and stack trace and prefixing its message
 * with the application version in parentheses.
 */
using System;
using Newtonsoft.Json;

public class TechLogV5 : ITechLog
{
  [JsonProperty(PropertyName = "level")]
  public LogLevel Level { get; }
  [JsonProperty(PropertyName = "message")]
  public string Message { get; }
  [JsonProperty(PropertyName = "stackTrace")]
  public string StackTrace { get; }

  TechLogV5(ILog log)
  {
    if (log == null)
      throw new ArgumentNullException("log");

    string appVersion = "(" + AppVersion.Instance + ")";

    Level = log.Level;
    // No space follows the closing parenthesis, so the version and the message run together.
    Message = appVersion + log.Message;
    StackTrace = log.StackTrace;
  }
}
