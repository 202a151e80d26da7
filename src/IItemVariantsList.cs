/*
 * Contract for a list of item variants that is filled from serialized text.
 */
using System.Collections.Generic;

public interface IItemVariantsList
{
    List<IItemVariants> List { get; }
    void Populate(string serializedSource);
}
