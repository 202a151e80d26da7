/// <summary>
/// The registry of activity logger actions
/// </summary>
public interface IActionRegistry
{
    /// <summary>
    /// Try pattern: read action only when the call returns true.
    /// </summary>
    bool TryGetAction(string key, out string action);
}
