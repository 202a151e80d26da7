/*
 * Zenject placeholder factory that builds an IAuthenticationKey from a string argument.
 */
using Zenject;

public class IAuthKeyFactory : PlaceholderFactory<string, IAuthenticationKey>
{
}
