/*
 * Builds a catalog in which every item kind starts neither available nor used.
 */
using System.Collections.Generic;

public sealed class ItemTypesV5 : ItemTypes {
    public ItemTypesV5() {
        // Omitting the flag arguments leaves both at ItemType's default of false.
        Product = new ItemType("product");
        Tester = new ItemType("tester");
        Accessory = new ItemType("accessory");
        PointOfSaleRepresentation = new ItemType("pointOfSaleRepresentation");
        Visual = new ItemType("visual");
        Furniture = new ItemType("furniture");
        Fixture = new ItemType("fixture");
        Object3D = new ItemType("object3D");
        CompositeObject3D = new ItemType("compositeObject3D");
        Shoes = new ItemType("shoes");
        Cloth = new ItemType("cloth");
        TextileAccessory = new ItemType("textileAccessory");
        StoreComponent = new ItemType("storeComponent");
        Cosmetic = new ItemType("cosmetic");
        CosmeticTester = new ItemType("cosmeticTester");
        Bottle = new ItemType("bottle");
        Factice = new ItemType("factice");
        Tobacco = new ItemType("tobacco");
        Watch = new ItemType("watch");
        // Holds only thirteen kinds: Cosmetic, CosmeticTester, Bottle, Factice, Tobacco and Watch
        // are assigned above but left out, so they are reachable through their own properties, not
        // by iterating All.
        All = new List<IItemType> {
            Product, Tester, Accessory, PointOfSaleRepresentation,
            Visual, Furniture, Fixture, Object3D, CompositeObject3D,
            Shoes, Cloth, TextileAccessory, StoreComponent
        };
    }
}
