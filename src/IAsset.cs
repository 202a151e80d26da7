/// <summary>
/// Contract for an asset that Populate fills from a serialized string, giving its URL, checksum and
/// 3D model id.
/// </summary>
public interface IAsset
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    string Url
    {
        get;
    }

    string Checksum
    {
        get;
    }

    string Model3dId
    {
        get;
    }

    #endregion

}
