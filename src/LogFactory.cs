/*
 * Zenject placeholder factory that creates an ILog from a LogLevel and two strings.
 */
using Zenject;

public class LogFactory : PlaceholderFactory<LogLevel, string, string, ILog>
{
}
