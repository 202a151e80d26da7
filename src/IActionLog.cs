/// <summary>
/// Exposes a getter only, so consumers can read the Action text but not set it.
/// </summary>
public interface IActionLog
{
    /// send method
	string Action { get; }
}
