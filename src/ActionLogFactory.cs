/*
 * Zenject placeholder factory that creates an IActionLog from an action string.
 */
using Zenject;

public class ActionLogFactory : PlaceholderFactory<string, IActionLog>
{
}
