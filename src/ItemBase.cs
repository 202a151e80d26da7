/*
 * Plain IItemModel holder filled by its constructor. The camera list is stored by reference, so
 * ScreenshotSettings' item shares that class's list.
 */
using System.Collections.Generic;

public class ItemBase : IItemModel
{
    public string Id { get; set; }

    public string ImageSize { get; set; }

    public string ImagePpi { get; set; }

    public List <ICamSettings> CamSettings { get; set; }

    public ItemBase (string id, string imageSize, string imagePpi, List<ICamSettings> camSettings)
    {
        Id = id;
        ImageSize = imageSize;
        ImagePpi = imagePpi;
        CamSettings = camSettings;
    }
}
