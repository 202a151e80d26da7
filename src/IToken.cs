/// <summary>
/// An authentication key that also exposes an expiration time read from its content.
/// </summary>
public interface IToken : IAuthenticationKey
{
    double ExpirationTime { get; }
}
