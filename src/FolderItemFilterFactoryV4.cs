/*
 * Builds the folder item filter with the same rule as the catalog factory. A TYPES list made up
 * only of the store component name, or an empty one, yields the point-of-sale 3D-object filter; a
 * missing or null TYPES list, or any other type, yields the plain reference filter.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;

public class FolderItemFilterFactoryV4 : IFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, IFolderItemFilter>
{
    private readonly IItemTypes _itemTypes;

    public FolderItemFilterFactoryV4(IItemTypes itemTypes)
    {
        _itemTypes = itemTypes;
    }
    
    public IFolderItemFilter Create(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent)
    {
        if (filterContent.TryGetValue(ElementFilter.FilterCategory.TYPES, out List<string> types))
        {
            if (types != null && !types.Except(new List<string> {_itemTypes.StoreComponent.Name}).Any())
            {
                return new VO_Reference_Object3D_Filter(filterContent);
            }
        }
        return new VO_Reference_Filter(filterContent);
    }
}
