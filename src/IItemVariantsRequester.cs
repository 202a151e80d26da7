/*
 * Contract for fetching the variants of a set of item ids through a callback.
 */
using System.Collections.Generic;

public interface IItemVariantsRequester
{
    void Request(List<string> itemIds, System.Action<List<IItemVariants>> onItemVariantsAvailable);
}
