/*
 * Assembles the client configuration from four independent requesters, one per part, and reports
 * all parts together through a single callback once every part has answered. Request stores the
 * callback and starts the four requests in turn. Each requester reports to the generic
 * OnRequestDone, which picks the slot by its type argument and marks that slot done. A requester
 * that throws synchronously is logged and counted as done with a null result, so the callback
 * still fires. The guideline id is not used, and the high-definition flag is always false.
 */
using System;



public class ConfigRequesterV5 : IConfigRequester {
    /// <summary>
    /// Kept in a field because the parts may arrive after Request has returned.
    /// </summary>
    private Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> _onConfigReceivedCallback;

    private readonly IUserPrivilegesRequester _userPrivilegesRequester;
    private readonly IUserInfosRequester _userInfosRequester;
    private readonly ILocalesRequester _localesRequester;
    private readonly IItemTypesRequester _itemTypesRequester;

    private IUserInfos _userInfos;
    private IUserPrivileges _userPrivileges;
    private ILocales _locales;
    private IItemTypes _itemTypes;
    private const bool _isHDClient = false;


    /// <summary>
    /// These flags are never cleared, so a second Request on the same instance triggers the
    /// callback as soon as any part answers, mixing new and earlier results.
    /// </summary>
    private bool _userPrivilegesRequestDone;
    private bool _userInfosRequestDone;
    private bool _localesRequestDone;
    private bool _itemTypesRequestDone;

    private ConfigRequesterV5(IUserPrivilegesRequester userPrivilegesRequester, IUserInfosRequester userInfosRequester, ILocalesRequester localesRequester, IItemTypesRequester itemTypesRequester) {
        _userPrivilegesRequester = userPrivilegesRequester;
        _userInfosRequester = userInfosRequester;
        _localesRequester = localesRequester;
        _itemTypesRequester = itemTypesRequester;
    }

    public void Request(string guidelineId, Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback) {
        // Stored before any request starts, because a requester may answer synchronously inside
        // its own Request call.
        _onConfigReceivedCallback = onConfigReceivedCallback ?? throw new ArgumentNullException(nameof(onConfigReceivedCallback));

        RequestUserPrivileges();

        RequestUserInfos();

        RequestLocales();

        RequestItemTypes();
    }

    private void RequestUserPrivileges() {
        try {
            // The requester's callback type fixes T, and T decides which slot the result fills.
            _userPrivilegesRequester.Request(OnRequestDone);
        } catch (Exception e) {
            Logger.LogError("Error requesting user privileges " + e);
            // The explicit type argument is required because a bare null gives no T to infer. It
            // routes the null to the privileges slot and marks that slot done.
            OnRequestDone<IUserPrivileges>(result: null);
        }
    }

    private void RequestUserInfos() {
        try {
            _userInfosRequester.Request(OnRequestDone);
        } catch (Exception e) {
            Logger.LogError("Error requesting user infos " + e);
            OnRequestDone<IUserInfos>(result: null);
        }
    }

    private void RequestLocales() {
        try {
            _localesRequester.Request(OnRequestDone);
        } catch (Exception e) {
            Logger.LogError("Error requesting locales " + e);
            OnRequestDone<ILocales>(result: null);
        }
    }

    private void RequestItemTypes() {
        try {
            _itemTypesRequester.Request(OnRequestDone);
        } catch (Exception e) {
            Logger.LogError("Error requesting item types " + e);
            OnRequestDone<IItemTypes>(result: null);
        }
    }

    private void OnRequestDone<T>(T result) {
        // The comparison is on the exact type, so a call such as OnRequestDone<UserInfosV4>
        // matches no branch, stores nothing and sets no flag.
        if (typeof(T) == typeof(IUserPrivileges)) {
            _userPrivileges = (IUserPrivileges)(object)result;
            _userPrivilegesRequestDone = true;
        }

        if (typeof(T) == typeof(IUserInfos)) {
            _userInfos = (IUserInfos)(object)result;
            _userInfosRequestDone = true;
        }

        if (typeof(T) == typeof(ILocales)) {
            _locales = (ILocales)(object)result;
            _localesRequestDone = true;
        }

        if (typeof(T) == typeof(IItemTypes)) {
            _itemTypes = (IItemTypes)(object)result;
            _itemTypesRequestDone = true;
        }

        // This fires when the last of the four flags is set, in whatever order the answers arrive.
        // If any requester never answers, the callback never fires.
        if (_userPrivilegesRequestDone && _userInfosRequestDone && _localesRequestDone && _itemTypesRequestDone) {
            OnAllRequestsDone();
        }
    }

    private void OnAllRequestsDone() {
        _onConfigReceivedCallback(_userPrivileges, _userInfos, _locales, _itemTypes, _isHDClient);
    }
}
