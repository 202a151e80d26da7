/*
 * Declares a fixed catalog of item kinds, one property each, plus aggregate lists that
 * implementers fill from those properties.
 */
using System.Collections.Generic;

public interface IItemTypes {
    IItemType Product { get; }
    IItemType Tester { get; }
    IItemType Accessory { get; }
    IItemType Cosmetic { get; }
    IItemType CosmeticTester { get; }
    IItemType Bottle { get; }
    IItemType Factice { get; }
    IItemType Tobacco { get; }
    IItemType PointOfSaleRepresentation { get; }
    IItemType Visual { get; }
    IItemType Furniture { get; }
    IItemType Fixture { get; }
    IItemType Object3D { get; }
    IItemType CompositeObject3D { get; }
    IItemType Shoes { get; }
    IItemType Watch { get; }
    IItemType Cloth { get; }
    IItemType TextileAccessory { get; }
    IItemType StoreComponent { get; }

    /// <summary>
    /// The item kinds an implementer chooses to include from the individual properties.
    /// </summary>
    List<IItemType> All { get; }
    /// <summary>
    /// Holds kind names as strings, not IItemType instances.
    /// </summary>
    List<string> NoHookOption { get; }
}
