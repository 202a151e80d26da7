/*
 * Chooses the catalog item filter from the filter categories. When the TYPES list holds only the
 * store component type name, it returns the 3D-object filter, which also sets the point-of-sale
 * flag; otherwise it returns the general reference filter.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;

public class CatalogItemFilterFactoryV4 : IFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, ICatalogItemFilter>
{
    private readonly IItemTypes _itemTypes;

    public CatalogItemFilterFactoryV4(IItemTypes itemTypes)
    {
        _itemTypes = itemTypes;
    }
    
    public ICatalogItemFilter Create(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent)
    {
        if (filterContent.TryGetValue(ElementFilter.FilterCategory.TYPES, out List<string> types))
        {
            // Except leaves nothing when every entry equals the store component name, so an empty
            // TYPES list also gives the 3D-object filter.
            if (types != null && !types.Except(new List<string> {_itemTypes.StoreComponent.Name}).Any())
            {
                return new VO_Reference_Object3D_Filter(filterContent);
            }
        }
        return new VO_Reference_Filter(filterContent);
    }
}
