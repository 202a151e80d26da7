/*
 * Fetches a guideline's client configuration with one HTTP request and deserializes the XML reply
 * into VO_Config_3D. It hands the privileges, user infos, locales, the injected item types and the
 * high-definition flag to the caller's callback. Request builds the URL, and OnConfig3DReceived
 * runs when the network layer reports back. The callback is invoked after every response,
 * including failed ones, in which case the config parts are null and the flag is false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

using Time = UnityEngine.Time;

public class ConfigRequesterV4 : IConfigRequester {
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IItemTypes _itemTypes;

    private ConfigRequesterV4(INetwork network, API api, IItemTypes itemTypes) {
        _network = network;
        _api = api;
        _itemTypes = itemTypes;
    }

    public void Request(string guidelineId, Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback) {
        if (onConfigReceivedCallback == null) throw new ArgumentNullException(nameof(onConfigReceivedCallback));
        // The id is concatenated into the query inside id tags as given, e.g. id 42 yields
        // ".../getconfig3d?parameters=<id>42</id>" appended to the API url.
        string url = _api.Url + "/data/config/getconfig3d?parameters=<id>" + guidelineId + "</id>";
        _network.SendRequestAsync(url, r => OnConfig3DReceived(r, onConfigReceivedCallback));
    }

    private void OnConfig3DReceived(IHttpResponse response, Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback) {
        Logger.Log("Configure guideline - Time : " + Time.time + "\n", Logger.DebugMask.NETWORK);

        // These defaults reach the callback when the request fails, when parsing throws, or when
        // deserialization yields null.
        bool isHDClient = false;
        UserInfosV4 userInfos = null;
        UserPrivilegesV4 userPrivileges = null;
        Locales_VO locales = null;

        if (response.StatusDone) {
            try {
                using (var reader = new XmlTextReader(new StringReader(response.Text))) {
                    // With no resolver, the reader does not fetch external entities or DTD
                    // references named in the reply.
                    reader.XmlResolver = null;
                    var deserializer = new XmlSerializer(typeof(VO_Config_3D));
                    var clientConfig = (VO_Config_3D)deserializer.Deserialize(reader);
                    if (clientConfig != null) {
                        // A missing application element leaves the flag false.
                        isHDClient = clientConfig.application?.hidef ?? false;
                        userInfos = clientConfig.user;
                        locales = clientConfig.locales;
                        // Privileges combine the user's role with the acl section; a missing user
                        // element passes a null role.
                        userPrivileges = new UserPrivilegesV4(userInfos?.Role, clientConfig.acl);
                    } else {
                        Logger.LogError("VO_Config is undefined!");
                    }
                }
            } catch (Exception e) {
                Logger.LogError("Error while reading client config XML" + response.Text);
                Logger.LogError(e.ToString());
            }
        } else {
            Logger.LogError("Error requesting : " + response.RequestURI);
        }

        // Reached on success and on every failure path, so each response produces exactly one
        // callback.
        onConfigReceivedCallback?.Invoke(userPrivileges, userInfos, locales, _itemTypes, isHDClient);
    }
}
