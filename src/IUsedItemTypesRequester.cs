/*
 * Contract for fetching names of item types in use, via a callback.
 */
using System;
using System.Collections.Generic;

public interface IUsedItemTypesRequester
{
    void Request(Action<List<string>> onUsedItemTypesReceived);
}
