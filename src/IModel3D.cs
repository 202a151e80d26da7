/// <summary>
/// 3D model contract: id, name, a settable asset, UUID, generic or specific model type and a
/// plan-or-poster flag.
/// </summary>
public interface IModel3D
{
    string Id
    {
        get;
    }

    string Name
    {
        get;
    }

    IAsset Asset
    {
        get; set;
    }

    // Currently always returning empty string...
    string UUID
    {
        get;
    }

    Model3DType ModelType
    {
        get;
    }

    bool IsPlanOrPoster
    {
        get;
    }
};
