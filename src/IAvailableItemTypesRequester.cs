/*
 * Contract for fetching creatable item type names, delivered through a callback.
 */
using System;
using System.Collections.Generic;

public interface IAvailableItemTypesRequester
{
    void Request(Action<List<string>> onAvailableItemTypesReceived);
}
