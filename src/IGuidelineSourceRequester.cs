/// <summary>
/// Contract for fetching guideline source text by id or guideline, delivered through a callback.
/// </summary>
public interface IGuidelineSourceRequester
{
    void Request(string id, System.Action<string> onSourceAvailable);
    void Request(IGuideline guideline, System.Action<string> onSourceAvailable);
}
