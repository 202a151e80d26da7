/*
 * Exchanges a user name and password for a credential string passed to a callback.
 */
using System;

public interface IAuthRequester
{
    void RequestAuthentication(string username, string password, Action<string> authCallback);
}
