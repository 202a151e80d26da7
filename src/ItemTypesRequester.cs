/*
 * Combines two independent lookups, used and available item type names, into flags on a shared
 * item type collection, then hands that collection to one callback. Request starts both lookups.
 * Each handler marks the matching items and sets its own received flag, and whichever handler
 * completes second fires the callback. A failed lookup, from a thrown exception or a null result,
 * still counts as done, so the callback runs with only the flags the other lookup set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ItemTypesRequester : IItemTypesRequester
{
    private readonly IItemTypes _itemTypes;
    private readonly IUsedItemTypesRequester _usedItemTypesRequester;
    private readonly IAvailableItemTypesRequester _availableItemTypesRequester;
    private bool _usedItemTypesReceived;
    private bool _availableItemTypesReceived;
    private Action<IItemTypes> _onItemTypesAvailable;

    private ItemTypesRequester(IUsedItemTypesRequester usedItemTypesRequester, IAvailableItemTypesRequester availableItemTypesRequester, IItemTypes itemTypes) {
        _usedItemTypesRequester = usedItemTypesRequester;
        _availableItemTypesRequester = availableItemTypesRequester;
        _itemTypes = itemTypes;
    }

    public void Request(Action<IItemTypes> onItemTypesAvailable) {
        _onItemTypesAvailable = onItemTypesAvailable ?? throw new ArgumentNullException(nameof(onItemTypesAvailable));
        RequestUsedItemTypes();
        RequestAvailableItemTypes();
    }

    private void RequestUsedItemTypes() {
        try {
            _usedItemTypesRequester.Request(OnUsedItemTypesReceived);
        } catch (Exception e) {
            Logger.LogError("Error requesting used item types " + e);
            // Calling the handler directly with null keeps a throwing requester from blocking
            // completion.
            OnUsedItemTypesReceived(null);
        }
    }

    private void RequestAvailableItemTypes() {
        try {
            _availableItemTypesRequester.Request(OnAvailableItemTypesReceived);
        } catch (Exception e) {
            Logger.LogError("Error requesting available item types " + e);
            OnAvailableItemTypesReceived(null);
        }
    }

    private void OnUsedItemTypesReceived(List<string> usedItemTypes) {
        if (usedItemTypes != null) {
            // Items are matched by exact Name. For example, usedItemTypes ["a"] marks item a as
            // used and leaves b unchanged, so flags are only ever set to true here and are never
            // cleared.
            _itemTypes.All.Where(i => usedItemTypes.Contains(i.Name)).ToList().ForEach(i => i.IsUsed = true);
        }
        _usedItemTypesReceived = true;

        if (AreAllRequestsDone())
            OnAllRequestsDone();
    }

    private void OnAvailableItemTypesReceived(List<string> availableItemTypes) {
        if (availableItemTypes != null) {
            _itemTypes.All.Where(i => availableItemTypes.Contains(i.Name)).ToList().ForEach(i => i.IsAvailable = true);
        }
        _availableItemTypesReceived = true;

        if (AreAllRequestsDone())
            OnAllRequestsDone();
    }

    private bool AreAllRequestsDone() {
        return _usedItemTypesReceived && _availableItemTypesReceived;
    }

    private void OnAllRequestsDone() {
        _onItemTypesAvailable(_itemTypes);
    }
}
