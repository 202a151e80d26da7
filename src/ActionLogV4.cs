/// <summary>
/// Wraps one action string, settable only through the private constructor and readable through
/// Action.
/// </summary>
public class ActionLogV4 : IActionLog
{
    private ActionLogV4(string action)
    {
        Action = action;
    }

    public string Action { get; private set; }
}
