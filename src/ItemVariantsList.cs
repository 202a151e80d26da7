/*
 * Holds item variants deserialized from a string by the injected serializer. List stays null until
 * Populate runs, and each call to Populate replaces it.
 */
using System.Collections.Generic;

public class ItemVariantsList : IItemVariantsList
{
    private readonly ISerializer _serializer;
    
    public List<IItemVariants> List { get; private set; }
    
    protected ItemVariantsList(ISerializer serializer)
    {
        _serializer = serializer;
    }

    public void Populate(string serializedSource)
    {
        List = _serializer.DeserializeList<IItemVariants, ItemVariants>(serializedSource);
    }
}
