/*
 * Declares the login and logout contract that both authentication flows implement.
 */
using System;

public interface IAuthentication
{
    void LogIn(string instanceName, string userEmail, string password, Action<string> onLoginComplete, string usurpedUserEmail = null);
    void LogOut(Action onDone);
}
