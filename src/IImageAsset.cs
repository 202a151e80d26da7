public interface IImageAsset
{
    /// <summary>
    /// Identifies the image independently of the two URL properties below.
    /// </summary>
    string Id
    {
        get;
    }

    /// <summary>
    /// Url of the image to load.
    /// </summary>
    string LodefURL
    {
        get;
    }

    /// <summary>
    /// Url of the image to load.
    /// </summary>
    string HidefURL
    {
        get;
    }
}
