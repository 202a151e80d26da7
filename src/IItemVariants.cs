/// <summary>
/// Variant lists and default variant ids for the item named by ItemId.
/// </summary>
public interface IItemVariants
{
    string ItemId
    {
        get;
    }

    IVariantInfoLists VariantInfoLists
    {
        get;
    }

    DefaultVariantIds DefaultVariantIds
    {
        get;
    }
}
