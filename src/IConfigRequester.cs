using System;


/**
 * API to get the client configuration.
 */
public interface IConfigRequester {
    /// <summary>
    /// Results arrive through the callback, not as a return value.
    /// </summary>
    void Request(string guidelineId, Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback);
}
