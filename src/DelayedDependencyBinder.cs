using Zenject;

//-------------------------------
/// <summary>
/// Provides methods to delay some specific dependency installation
/// </summary>
public class DelayedDependencyBinder : IDelayedDependencyBinder
{
    private readonly DiContainer _container;

    //-------------------------------
    public DelayedDependencyBinder(DiContainer container)
    {
        _container = container;
    }

    //-------------------------------
    /// <summary>
    /// Install display dependent bindings
    /// </summary>
    /// <param name="isV5">True if this is an API V5 connection</param>
    public void InstallDelayedBindings(bool isV5)
    {
        // isV5 becomes the installer's constructor argument and selects which set of bindings is
        // installed.
        Installer<bool, DelayedDisplayInstaller>.Install(_container, isV5);
    }

    //-------------------------------
    /// <summary>
    /// Install IAuthenticationKey instance
    /// </summary>
    /// <param name="isV5">True if this is an API V5 connection</param>
    /// <param name="authenticationKey">Authentication key to bind</param>
    public void InstallAuthKeyInstance(bool isV5, IAuthenticationKey authenticationKey)
    {
        // Installs into the same container as the display bindings. With isV5, the key is also
        // bound as IToken.
        Installer<bool, IAuthenticationKey, DelayedAuthKeyInstaller>.Install(_container, isV5, authenticationKey);
    }

    //-------------------------------
    /// <summary>
    /// Install ISessionInfo instance
    /// </summary>
    /// <param name="sessionInfo">Session information to bind</param>
    public void InstallSessionInfoInstance(ISessionInfo sessionInfo)
    {
        // Binds the given session info into the shared container.
        Installer<ISessionInfo, DelayedSessionInfoInstaller>.Install(_container, sessionInfo);
    }
}
