/*
 * Contract for filtered element list requests whose results arrive through a callback.
 */
using System;
using System.Collections.Generic;

public interface IElementListRequester<TElement, TFilter> where TElement : IElement
        where TFilter : IElementFilter
{
    void Request(TFilter filter, Action<List<TElement>, List<string>> onElementReceivedCallback);
}
