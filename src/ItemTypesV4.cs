/*
 * Builds a catalog in which every item kind starts both available and used. All lists all nineteen
 * kinds in an order different from the assignments below.
 */
using System.Collections.Generic;

public sealed class ItemTypesV4 : ItemTypes {
    public ItemTypesV4() {
        // Both flags are passed as true for each kind assigned here.
        Product = new ItemType("product", true, true);
        Tester = new ItemType("tester", true, true);
        Accessory = new ItemType("accessory", true, true);
        PointOfSaleRepresentation = new ItemType("pointOfSaleRepresentation", true, true);
        Visual = new ItemType("visual", true, true);
        Furniture = new ItemType("furniture", true, true);
        Fixture = new ItemType("fixture", true, true);
        Object3D = new ItemType("object3D", true, true);
        CompositeObject3D = new ItemType("compositeObject3D", true, true);
        Shoes = new ItemType("shoes", true, true);
        Cloth = new ItemType("cloth", true, true);
        TextileAccessory = new ItemType("textileAccessory", true, true);
        StoreComponent = new ItemType("object3D", true, true);
        Cosmetic = new ItemType("cosmetic", true, true);
        CosmeticTester = new ItemType("cosmeticTester", true, true);
        Bottle = new ItemType("bottle", true, true);
        Factice = new ItemType("factice", true, true);
        Tobacco = new ItemType("tobacco", true, true);
        Watch = new ItemType("watch", true, true);
        // This list's order, not the assignment order, decides iteration order: product-like kinds
        // come first, then accessory, display and apparel kinds; NoHookOption does not depend on
        // it because it reads the properties directly.
        All = new List<IItemType> {
            Product, Tester, Cosmetic, CosmeticTester, Bottle,
            Factice, Tobacco, Watch, Accessory, PointOfSaleRepresentation,
            Visual, Furniture, Fixture, Object3D, CompositeObject3D,
            Shoes, Cloth, TextileAccessory, StoreComponent
        };
    }
}
