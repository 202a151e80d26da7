/*
 * Common contract for keep-alive strategies that report session expiry.
 */
using System;

public interface IAuthRefresher
{
    event Action OnSessionExpired;

    void KeepAlive();
}
