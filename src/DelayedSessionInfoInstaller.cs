/*
 * Binds the ISessionInfo instance passed to Install as a single instance, so later resolves of
 * ISessionInfo return that exact object.
 */
using Zenject;

/// <summary>
/// Binder for delayed session information installation
/// </summary>
public class DelayedSessionInfoInstaller : Installer<ISessionInfo, DelayedSessionInfoInstaller>
{
    private readonly ISessionInfo _sessionInfo;

    private DelayedSessionInfoInstaller(ISessionInfo sessionInfo)
    {
        _sessionInfo = sessionInfo;
    }

    public override void InstallBindings()
    {
        Container.Bind<ISessionInfo>().FromInstance(_sessionInfo).AsSingle();
    }
}
