/*
 * Binds an authentication key supplied at runtime into the container as a single instance; when
 * isV5 is true, the same object is also bound as IToken, so both interfaces resolve to one object.
 */
using Zenject;

/// <summary>
/// Binder for delayed authentication key installation
/// </summary>
public class DelayedAuthKeyInstaller : Installer<bool, IAuthenticationKey, DelayedAuthKeyInstaller>
{
    private readonly bool _isV5;
    private readonly IAuthenticationKey _authenticationKey;

    //-------------------------------
	DelayedAuthKeyInstaller(bool isV5, IAuthenticationKey authenticationKey)
    {
        _isV5 = isV5;
        _authenticationKey = authenticationKey;
    }

    //-------------------------------
    /// <summary>
    /// Install dependencies
    /// </summary>
    public override void InstallBindings()
    {
        if(_isV5)
        {
            // When isV5 is true the key must implement IToken, or this cast throws before either
            // binding is added.
            Container.Bind<IToken>().FromInstance((IToken)_authenticationKey).AsSingle();
        }
        Container.Bind<IAuthenticationKey>().FromInstance(_authenticationKey).AsSingle();
    }
}
