using System.Linq;
using UnityEngine;
using Xunit;

// Moving the selection with the mouse in Move mode (jobs M01, M10, M11, D29): guideline 3939 (a wall shelf box, node 1,
// 1.2 x 1.8 x 0.4 centred on the origin, its two bottles inside) seen from the front, and a bottle (0.04 x 0.12 x 0.04,
// centred on its position) created on the root in front of it and clicked (selected).
[Collection("api")]
public class DragJobTests : SceneTest
{
    public DragJobTests(ApiFixture fixture) : base(fixture) { }

    /// <summary>
    /// Screen point of a world position seen by the main camera; its z carries the depth, so the
    /// differences taken from it include depth too.
    /// </summary>
    static Vector3 Screen(Vector3 world) => CameraController.Main.Camera.WorldToScreenPoint(world);
    static Item Create(string id, Vector3 at)
    {
        CommandManager.GetInstance().SetCommand($"CreateItem({id}, Vector3({at.x},{at.y},{at.z}), Quaternion(0,0,0,1), -1, Default, false, null)");
        Item item = null;   // the placeholder item is replaced by the loaded one
        // Takes the highest-id Item as the new one and waits, up to 5, until it is no longer the
        // DummyLibItem placeholder; the assignment inside the lambda keeps the last node seen.
        Assert.True(RunUntil(() => !((item = SceneManager.GetInstance().GetAllNodes().OfType<Item>().OrderBy(n => n.m_id).Last()) is DummyLibItem), 5));
        return item;
    }

    Item LoadWithBottle(CameraController.ViewOrientation view = CameraController.ViewOrientation.Front)
    {
        OpenGuideline(Fixture.V5Session());
        var bottle = Create("1001", new Vector3(0.3f, 0, -0.6f));
        CameraController.Main.FocusOnScene(view, false);
        GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Move);
        Host.ClickMouse(0, Screen(bottle.GetAnchor()));
        Assert.Equal(new Node[] { bottle }, ManipulationsManager.GetInstance().SelectedNodes);
        return bottle;
    }

    // Grabs the node at its anchor and drags it so that the anchor ends on the pixel of `target`: the drag starts on the
    // first moved frame and from then the anchor keeps its pixel offset to the pointer, so the pointer goes 1/9 further.
    static void DragAnchorTo(Node node, Vector3 target)
    {
        var from = Screen(node.GetAnchor());
        // Worked numbers: with the anchor 90 px from the target, the pointer moves 100 px in 10
        // steps; the first 10 px pass before the drag starts and the remaining 90 px carry the
        // anchor.
        Host.DragMouse(0, from, from + (Screen(target) - from) * (10 / 9f), 10);
    }

    [Fact]
    public void M01_DraggingTheBottleOntoTheShelfFrontDropsItThereStandingOnTheFaceAndUndoRestores()
    {
        var bottle = LoadWithBottle();
        DragAnchorTo(bottle, new Vector3(0.3f, 0.5f, -0.2f));
        // The shelf is 0.4 deep and centred on the origin, so its front face is at z -0.2.
        Near(new Vector3(0.3f, 0.5f, -0.2f), bottle.transform.position);
        Near(Vector3.back, bottle.transform.up);   // stood on the face: up along its normal
        Assert.Same(N(1), bottle.Parent);
        // Undo must restore both the position and the root as parent.
        CommandManager.GetInstance().SetCommand("Undo()");
        Near(new Vector3(0.3f, 0, -0.6f), bottle.transform.position);
        Assert.Same(N(-1), bottle.Parent);
    }

    [Fact]
    public void D29_ShiftDragDropsAClonePutsTheOriginalBackAndUndoDeletesTheClone()
    {
        var bottle = LoadWithBottle();
        // Shift stays held for the whole drag and is released only after the drop.
        Host.HoldKeys(KeyCode.LeftShift);
        DragAnchorTo(bottle, new Vector3(0.3f, 0.5f, -0.2f));
        Host.ReleaseKeys();
        // After the drop only the clone is selected; the original is put back in place.
        var clone = (Item)ManipulationsManager.GetInstance().SelectedNodes.Single();
        Assert.NotSame(bottle, clone);
        Assert.Equal("1001", clone.Model.GetExternalId());
        Near(new Vector3(0.3f, 0.5f, -0.2f), clone.transform.position);
        Assert.Same(N(1), clone.Parent);
        Near(new Vector3(0.3f, 0, -0.6f), bottle.transform.position);
        CommandManager.GetInstance().SetCommand("Undo()");
        Assert.True(clone.IsDeleted);
        Assert.False(bottle.IsDeleted);
    }

    // A multi-shape item (the scarf 1008: its hidden variants are culled as invisible) is picked by a click once loaded
    // (so Shift+drag can clone it).
    [Fact]
    public void D29_AClickSelectsALoadedMultiShapeItem()
    {
        LoadWithBottle();
        var scarf = Create("1008", new Vector3(-0.3f, 0, -0.6f));
        // Waits for the load because the click picks it only once loaded.
        Assert.True(RunUntil(() => scarf.IsLoaded, 5));
        // Clicked at its centre rather than its anchor.
        Host.ClickMouse(0, Screen(scarf.GetCenter()));
        Assert.Equal(new Node[] { scarf }, ManipulationsManager.GetInstance().SelectedNodes);
    }

    [Fact]
    public void M11_ABottleDroppedNearTheShelfFaceEdgeSnapsItsSideOntoTheEdge()
    {
        var bottle = LoadWithBottle();
        // 5 mm (< 5 px at 3.4 m) from touching the face's left edge (x -0.6): moved to touch it, its half width 0.02 inside
        DragAnchorTo(bottle, new Vector3(-0.575f, 0.5f, -0.2f));
        // Worked numbers: at x -0.575 its left side is at -0.595, 5 mm short of the edge; snapping
        // it to -0.6 puts the centre at -0.58.
        Near(new Vector3(-0.58f, 0.5f, -0.2f), bottle.transform.position);
    }

    [Fact]
    public void M10_ABottleDroppedOnTheShelfTalkerSnapsToItsPivotPoint()
    {
        var bottle = LoadWithBottle();
        // item 1004: a box sized to its 100 x 60 x 2 mm facing, centred on its position; child "pivotsnap" on the box top
        var talker = Create("1004", new Vector3(-0.4f, 0, -0.6f));
        // The talker is 2 mm thick and centred on z -0.6, so its front face is at -0.601.
        DragAnchorTo(bottle, new Vector3(-0.4f, 0, -0.601f));
        // The box is 60 mm high and centred on y 0, so its top, where pivotsnap sits, is at y
        // 0.03.
        Near(new Vector3(-0.4f, 0.03f, -0.6f), bottle.transform.position);
        Near(Vector3.up, bottle.transform.up);
        Assert.Same(talker, bottle.Parent);
        Assert.Equal(DropSnapType.Pivot, bottle.Model.DropSnapType);
    }

    [Fact]
    public void M01_ABottleDraggedFromTheShelfTopOntoTheShownFloorLandsOnItUnderTheRoot()
    {
        var bottle = LoadWithBottle(CameraController.ViewOrientation.Top);   // seen from above
        Host.PressKeys(KeyCode.B);   // 3939's <background /> hides the floor (the root, -1): B shows it again
        // y 0.9 is the top of the 1.8 high shelf, so the first drag parents the bottle to node 1
        // before it is moved to the floor.
        DragAnchorTo(bottle, new Vector3(0.3f, 0.9f, 0));
        Assert.Same(N(1), bottle.Parent);
        DragAnchorTo(bottle, new Vector3(0.3f, 0, -1f));
        Near(new Vector3(0.3f, 0.001f, -1f), bottle.transform.position);   // dropped on the root: lifted 1 mm
        Near(Vector3.up, bottle.transform.up);
        Assert.Same(N(-1), bottle.Parent);
    }
}
