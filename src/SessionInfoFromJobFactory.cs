/*
 * Zenject factory: Create takes a job and a string and returns an ISessionInfo.
 */
using JetBrains.Annotations;
using Zenject;

public class SessionInfoFromJobFactory: PlaceholderFactory<IJobModel, string, ISessionInfo>
{
}
