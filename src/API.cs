/// <summary>
/// Plain holder for a settable Url string, with an empty constructor.
/// </summary>
public class API
{
    public string Url { get; set; }

    public API()
    {
    }
}
