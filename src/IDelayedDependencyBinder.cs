/*
 * Contract for installing delayed bindings, an authentication key and session info; two take an
 * isV5 flag.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

public interface IDelayedDependencyBinder
{
    void InstallDelayedBindings(bool isV5);
    void InstallAuthKeyInstance(bool isV5, IAuthenticationKey authenticationKey);
    void InstallSessionInfoInstance(ISessionInfo sessionInfo);
}
