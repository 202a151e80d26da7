/*
 * Contract for fetching item types, delivered through a callback once ready.
 */
using System;

public interface IItemTypesRequester
{
    void Request(Action<IItemTypes> onItemTypesAvailable);
}
