/// <summary>
/// Gives real time since startup and the current Unix time behind an interface.
/// </summary>
public interface ITimeUtils
{
    float RealTimeSinceStartup { get; }

    long GetUnixTime();
}
