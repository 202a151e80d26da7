/*
 * Zenject factory: Create takes one string and returns an ISessionInfo.
 */
using Zenject;
using JetBrains.Annotations;

public class SessionInfoFromStringFactory: PlaceholderFactory<string, ISessionInfo>
{
}
