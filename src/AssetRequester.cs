/*
 * Fetches a 3D model's asset-bundle description over the network and hands the resulting asset to
 * a callback. The request URL is the API base URL followed by /model3ds/{id}/files/assetbundle. An
 * empty asset is made through the factory before sending, and is filled from the response text
 * once the request succeeds. An empty id, a failed request or a parse exception each log an error
 * and pass null to the callback.
 */
using System;
using Zenject;

public interface IAssetRequester
{
    void Request(string model3DId, Action<IAsset> onAssetAvailable);
}

public class AssetRequester : IAssetRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IAssetFactory _assetFactory;

    private AssetRequester(INetwork network, API api, IAssetFactory assetFactory)
    {
        _network = network;
        _api = api;
        _assetFactory = assetFactory;
    }

    public void Request(string model3DId, Action<IAsset> onAssetAvailable)
    {
        // A missing callback throws, since every other path ends by invoking it.
        if (onAssetAvailable == null)
        {
            throw new ArgumentNullException("onAssetAvailable");
        }

        if (string.IsNullOrEmpty(model3DId))
        {
            Logger.LogError("Model3D Id is null or empty, cannot fetch infos about the underlying asset!", null);
            onAssetAvailable(null);
            return;
        }

        // The asset is created before sending so that the response closure captures it; that
        // closure sets it to null on failure.
        IAsset asset = _assetFactory.Create();
        _network.SendRequestAsync(_api.Url + "/model3ds/" + model3DId + "/files/assetbundle",
            response =>
            {
                if (response.StatusDone)
                {
                    try
                    {
                        asset.Populate(response.Text);
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError("Asset deserialization failed: " + exception.Message + 
                                        "\nSerialized content: " + response.Text, null);
                        asset = null;
                    }
                }
                else
                {
                    Logger.LogError("Error requesting : " + response.RequestURI + "\n", null);
                    asset = null;
                }

                onAssetAvailable(asset);
            });
    }
}

public class IAssetFactory : PlaceholderFactory<IAsset>
{
}
