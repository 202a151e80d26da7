using System.Linq;
using LORREDOR.Command;
using UnityEngine;
using Xunit;

// 2D guidelines in the 3D scene. Guideline 3941 (mm, y down): bay 1 (0..1000 wide, 400 deep, bay theme 601) holds a shelf
// (top 500 up, 1000 x 20 x 400) whose shelfproduct area (300 high) holds catalog item 1001 (40 x 120 x 40, x=100, stock 3);
// bay 2 (1000..2000, no theme) holds the same shelf. V4 sessions: bay themes come from the V4 /data/visualelementtheme.
[Collection("api")]
public class Guideline2dJobTests : SceneTest
{
    public Guideline2dJobTests(ApiFixture fixture) : base(fixture) { }

    static void Command(string line)
    {
        CommandManager.GetInstance().SetCommand(line);
        Assert.True(RunUntil(() => !CommandManager.GetInstance().IsWaitingForSynchronizedCommandEnd, 20));
    }

    static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"{expected:F4} != {actual:F4}");

    void Load()
    {
        OpenGuideline(Fixture.V4Session());
    }

    // Items are placed on the shelf's top-left-front corner + their doc position, pushed half their depth (0.04 m) forward,
    // and stocked along the depth: min(floor(0.4 / 0.04), stock 3) = 3.
    static void AssertStock(Node parent, float x, float y)
    {
        var items = parent.GetComponentsInChildren<Item>().Where(i => i != parent && i.Model.GetExternalId() == "1001").OrderBy(i => i.transform.position.z).ToList();
        Assert.Equal(3, items.Count);
        Assert.All(items, i => Assert.Same(parent, i.Parent));
        for (int k = 0; k < 3; k++) AssertNear(new Vector3(x, y, -0.18f + 0.04f * k), items[k].transform.position);
    }

    // D38 + D22 + D13, at (2,0,0) on the floor: the bays are centred on the point (bays centre x 1.0, z 0.2); bay 1's shelf is the
    // theme's "shelf" part (its mesh 1 x 0.02 x 0.4, scale 1), bay 2's the unit-cube template scaled to the shelf; undo hides all.
    [Fact]
    public void D38_D22_D13_ImportBuildsBaysShelvesItemsAndStock()
    {
        Load();
        Command("Import2dGuideline(3941, Vector3(2,0,0), -1)");
        var g2d = Object.FindObjectsOfType<G2dItem>().Single();
        var bays = g2d.transform.Find("baysRoot").Cast<Transform>().ToList();
        Assert.Equal(new[] { "Bay", "Bay" }, bays.Select(b => b.name));
        AssertNear(new Vector3(1f, 0f, -0.2f), bays[0].position);
        AssertNear(new Vector3(2f, 0f, -0.2f), bays[1].position);
        var themed = bays[0].Find("shelf");
        var plain = bays[1].Find("shelf");
        AssertNear(new Vector3(1.5f, 0.49f, 0f), themed.position);
        AssertNear(new Vector3(2.5f, 0.49f, 0f), plain.position);
        AssertNear(new Vector3(1f, 0.02f, 0.4f), themed.GetComponent<MeshFilter>().sharedMesh.bounds.size);
        AssertNear(Vector3.one, themed.localScale);
        AssertNear(new Vector3(1f, 0.02f, 0.4f), plain.localScale);
        AssertStock(g2d, 1.5f - 0.5f + 0.1f + 0.02f, 0.5f);

        Command("Undo()");
        Assert.All(g2d.GetComponentsInChildren<Node>(), n => Assert.True(n.IsDeleted));
    }

    // D38 onto a G2dMappingItem: catalog item 1030's asset carries tag_g2dmapping/bay_0/shelf_0 (0.8 m up in the asset, which
    // sits at the item's origin when the item is at y 1). The document's first shelf maps onto it: the items go under the
    // gondola, their shelf corner = shelf_0 - (0.5 doc shelf width, 0, 0.5 mapped depth); undo hides them, not the gondola.
    [Fact]
    public void D38_ImportOntoAMappingItemFillsItsShelf()
    {
        Load();
        Command("CreateItem(1030, Vector3(-2,1,0), Quaternion(0,0,0,1), -1, Default, false, null)");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<G2dMappingItem>().Any(g => g.IsLoaded)));
        var gondola = Object.FindObjectsOfType<G2dMappingItem>().Single();
        Command("Import2dGuideline(3941, Vector3(-2,1,0), " + gondola.m_id + ")");
        Assert.True(RunUntil(() => !Object.FindObjectsOfType<G2dItem>().Any()));   // the loader G2dItem goes, its stock to the gondola
        AssertStock(gondola, -2f - 0.5f + 0.1f + 0.02f, 0.8f);

        Command("Undo()");
        Assert.False(gondola.IsDeleted);
        Assert.All(gondola.GetComponentsInChildren<Item>().Where(i => i != gondola), i => Assert.True(i.IsDeleted));
    }

    // D36 on a G2dItem: one G2dItem per bay at ref + (bay x + width/2 - bays centre x 1.0, 0, bay z + depth/2 - centre z 0.2),
    // each building only its bay (shelf where it was); the stock goes to the bay whose bounds hold it. Undo restores the one.
    [Fact]
    public void D36_BreakCompositeSplitsA2dGuidelineIntoOneItemPerBay()
    {
        Load();
        Command("Import2dGuideline(3941, Vector3(2,0,0), -1)");
        var g2d = Object.FindObjectsOfType<G2dItem>().Single();
        Command($"Select({g2d.m_id})");
        Command("BreakComposite()");
        var split = Object.FindObjectsOfType<G2dItem>().Where(g => !g.IsDeleted).OrderBy(g => g.transform.position.x).ToList();
        Assert.True(g2d.IsDeleted);
        Assert.Equal(2, split.Count);
        for (int k = 0; k < 2; k++)
        {
            AssertNear(new Vector3(1.5f + k, 0f, 0f), split[k].transform.position);
            AssertNear(new Vector3(1.5f + k, 0.49f, 0f), split[k].transform.Find("baysRoot").Cast<Transform>().Single().Find("shelf").position);
        }
        AssertStock(split[0], 1.12f, 0.5f);
        Assert.Empty(split[1].Children);

        Command("Undo()");
        Assert.False(g2d.IsDeleted);
        Assert.All(split, g => Assert.True(g.IsDeleted));
        AssertStock(g2d, 1.12f, 0.5f);
    }
}
