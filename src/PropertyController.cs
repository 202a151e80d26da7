/// <summary>
/// An observable value of any type (choice lists, strings...), see PropertyController&lt;T&gt;.
/// </summary>
public class PropertyController : PropertyController<object>
{
    public PropertyController()
    {
    }

    /// <summary>
    /// The start value also becomes PreviousValue; no event is raised.
    /// </summary>
    public PropertyController(object value) : base(value)
    {
    }
}
