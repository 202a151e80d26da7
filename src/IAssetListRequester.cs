/*
 * Contract for requesting assets that match a filter, delivered through a callback.
 */
using System;
using System.Collections.Generic;

public interface IAssetListRequester
{
	void Request(IAssetFilter filter, Action<List<IAsset>> onAssetAvailable);
}
