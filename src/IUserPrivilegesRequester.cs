/*
 * Declares an asynchronous request that delivers user privileges through a callback.
 */
using System;

public interface IUserPrivilegesRequester
{
  void Request(Action<IUserPrivileges> onUserPrivilegesAvailable);
}
