/// <summary>
/// Locale code paired with application and instance file strings.
/// </summary>
public interface ILocaleInfo
{
	string Locale { get; }
	string ApplicationFile { get; }
	string InstanceFile { get; }
}
