/*
 * Fetches the names of item types in use and passes them to a caller callback, or null on any
 * failure. The endpoint depends on the session. A guideline context queries the element's
 * guideline with every known item type name; otherwise a general used-types endpoint is called.
 * The reply is parsed directly as a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class UsedItemTypesRequester : IUsedItemTypesRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;
    private readonly IItemTypes _itemTypes;
    private readonly ISessionInfo _sessionInfo;
    private Action<List<string>> _onUsedItemTypesReceived;

    private UsedItemTypesRequester(INetwork network, API api, ISerializer serializer, ISessionInfo sessionInfo, IItemTypes itemTypes) {
        _network = network;
        _api = api;
        _serializer = serializer;
        _sessionInfo = sessionInfo;
        _itemTypes = itemTypes;
    }

    public void Request(Action<List<string>> onUsedItemTypesReceived) {
        _onUsedItemTypesReceived = onUsedItemTypesReceived ?? throw new ArgumentNullException(nameof(_onUsedItemTypesReceived));
        _network.SendRequestAsync(BuildRequestURI(), OnUsedItemTypesReceived);
    }

    private string BuildRequestURI() {
        // Example: items a and b give the query string ?type[]=a&type[]=b, and with no items the
        // query ends in ?type[]= .
        return _sessionInfo.GuidelineContext
            ? $"{_api.Url}/privates/guidelines/{_sessionInfo.ElementId}/itemTypes?type[]={string.Join("&type[]=", _itemTypes.All.Select(i => i.Name))}"
            : $"{_api.Url}/items/types/used";
    }

    private void OnUsedItemTypesReceived(IHttpResponse response) {
        if (response.StatusDone) {
            try {
                List<string> itemTypeUsedNames = _serializer.Deserialize<List<string>>(response.Text);
                _onUsedItemTypesReceived(itemTypeUsedNames);
            } catch (Exception e) {
                Logger.LogError("Error when deserializing : " + response.Text + "\n" + e);
                _onUsedItemTypesReceived(null);
            }
        } else {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            // A non-success status reports null, which ItemTypesRequester treats as finished with
            // no names marked.
            _onUsedItemTypesReceived(null);
        }
    }
}
