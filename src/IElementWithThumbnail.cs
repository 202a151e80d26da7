/// <summary>
/// An element that also exposes a thumbnail image asset.
/// </summary>
public interface IElementWithThumbnail : IElement
{
    IImageAsset Thumbnail
    {
        get;
    }
}
