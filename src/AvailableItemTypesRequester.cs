/*
 * Fetches the item types endpoint asynchronously and hands the parsed list of creatable type names
 * to a caller callback. Request stores the callback in a field that OnItemTypesReceived reads
 * later, so a second Request made before the reply replaces the earlier callback. Any failure
 * reports null instead of a list.
 */
using System;
using System.Collections.Generic;

public class AvailableItemTypesRequester : IAvailableItemTypesRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;
    private Action<List<string>> _onAvailableItemTypesReceived;

    private AvailableItemTypesRequester(INetwork network, API api, ISerializer serializer) {
        _network = network;
        _api = api;
        _serializer = serializer;
    }

    public void Request(Action<List<string>> onAvailableItemTypesReceived) {
        _onAvailableItemTypesReceived = onAvailableItemTypesReceived ?? throw new ArgumentNullException(nameof(onAvailableItemTypesReceived));
        _network.SendRequestAsync($"{_api.Url}/items/types", OnItemTypesReceived);
    }

    private void OnItemTypesReceived(IHttpResponse response) {
        if (response.StatusDone) {
            try {
                AvailableItemTypes itemTypes = _serializer.Deserialize<AvailableItemTypes>(response.Text);
                _onAvailableItemTypesReceived(itemTypes.List);
            } catch (Exception e) {
                Logger.LogError("Error when deserializing : " + response.Text + "\n" + e);
                _onAvailableItemTypesReceived(null);
            }
        } else {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            // A failed status yields null rather than an empty list, so callers can tell a failure
            // from an empty result.
            _onAvailableItemTypesReceived(null);
        }
    }
}
