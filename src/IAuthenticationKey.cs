/// <summary>
/// Common contract for credential values: Set validates and replaces the read-only Content.
/// </summary>
public interface IAuthenticationKey
{
    string Content { get; }

    void Set(string content);
}
