/*
 * Serves as the shared base for item kind catalogs: derived constructors assign each kind property
 * and All, while the base constructor records the newest catalog in a static field for global
 * lookup. NoHookOption derives names from six of those kinds on first read.
 */
using System.Collections.Generic;

public abstract class ItemTypes : IItemTypes {
    private List<string> _noHookOption;
    /// <summary>
    /// Overwritten by every construction, so GetInstance returns whichever derived catalog was
    /// built last.
    /// </summary>
    private static ItemTypes _instance;

    /// <summary>
    /// Built once and then cached; it reads Name on each listed kind, so reading it before those
    /// properties are assigned throws NullReferenceException.
    /// </summary>
    public List<string> NoHookOption =>
        _noHookOption ?? (_noHookOption = new List<string> {
            Visual.Name,
            Object3D.Name,
            Furniture.Name,
            Fixture.Name,
            CompositeObject3D.Name,
            PointOfSaleRepresentation.Name
        });

    public IItemType Product { get; protected set; }
    public IItemType Tester { get; protected set; }
    public IItemType Accessory { get; protected set; }
    public IItemType Cosmetic { get; protected set; }
    public IItemType CosmeticTester { get; protected set; }
    public IItemType Bottle { get; protected set; }
    public IItemType Factice { get; protected set; }
    public IItemType Tobacco { get; protected set; }
    public IItemType PointOfSaleRepresentation { get; protected set; }
    public IItemType Visual { get; protected set; }
    public IItemType Furniture { get; protected set; }
    public IItemType Fixture { get; protected set; }
    public IItemType Object3D { get; protected set; }
    public IItemType CompositeObject3D { get; protected set; }
    public IItemType Shoes { get; protected set; }
    public IItemType Watch { get; protected set; }
    public IItemType Cloth { get; protected set; }
    public IItemType TextileAccessory { get; protected set; }
    public IItemType StoreComponent { get; protected set; }
    public virtual List<IItemType> All { get; protected set; }

    /// <summary>
    /// Returns null until some derived catalog has been constructed.
    /// </summary>
    public static ItemTypes GetInstance() => _instance;

    /// <summary>
    /// Runs before the derived constructor body, so the instance is published before its kind
    /// properties are assigned.
    /// </summary>
    protected ItemTypes() {
        _instance = this;
    }
}
