/*
 * Contract for fetching a composite's source text and delivering it through a callback.
 */
using System;

public interface ICompositeSourceRequester
{
	void Request(string itemId, string itemCompositeUrl, Action<string> onSourceAvailable);
}
