/*
 * Contract for fetching user infos and delivering them through a callback.
 */
using System;

public interface IUserInfosRequester
{
    void Request(Action<IUserInfos> onUserInfosAvailable);
}
