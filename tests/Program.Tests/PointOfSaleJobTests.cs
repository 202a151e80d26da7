using System.Linq;
using LORREDOR.Command;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;

// The modeled point of sale (P01-P07): a floor plan created from the toolbar, its outline drawn and edited through the typed
// commands, and the meshes the outline computes (walls facing the room, floor up, ceiling down, openings cut in the walls).
[Collection("api")]
public class PointOfSaleJobTests : SceneTest
{
    public PointOfSaleJobTests(ApiFixture fixture) : base(fixture) { }

    ModeledPointOfSaleItem pos;
    ControlOutline outline;
    int m;

    static void Cmd(string command)
    {
        CommandManager.GetInstance().SetCommand(command);
        Host.Frame();
    }

    static Mesh MeshOf(ControlOutline o) => o.Transform.GetComponent<MeshFilter>().sharedMesh;

    // The face normals (area-weighted) of a submesh's triangles, one per triangle.
    static Vector3[] FaceNormals(Mesh mesh, int subMesh)
    {
        var v = mesh.vertices;
        var t = mesh.GetTriangles(subMesh);
        return Enumerable.Range(0, t.Length / 3).Select(i => Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]) / 2f).ToArray();
    }

    // P01 then P06/P02: a new floor plan from the toolbar, an outline manipulator added to it, a 4 m x 2 m room drawn and closed.
    void LoadRoom()
    {
        // each load is a new play: the registries and library entries a previous test's scene left in statics are emptied
        OpenGuideline(Fixture.V5Session("GuidelineId=3940"));
    }

    void DrawRoom()
    {
        LoadRoom();
        (pos, _) = DrawFloorPlan();
        Assert.Same(pos, SceneManager.GetInstance().GetNode(pos.m_id));
        outline = ((ModeledPointOfSaleModifier)((ModifiableItemModel)pos.Model).Modifiers[0]).ControlOutlines.Single();
        m = outline.Manipulator.Id;
    }

    // The scene camera set to look at a point from a given position; a left drag between two world points, aimed with it.
    static void Look(Vector3 from, Vector3 euler)
    {
        CameraController.Main.Transform.position = from;
        CameraController.Main.Transform.rotation = Quaternion.Euler(euler);
        Host.Frame();
    }


    static void Drag(Vector3 from, Vector3 to, int steps = 10)
    {
        var camera = CameraController.Main.Camera;
        Host.DragMouse(0, camera.WorldToScreenPoint(from), camera.WorldToScreenPoint(to), steps);
    }

    // P01/P05: a floor plan created from the toolbar opens in modify mode; the inspector's apply keeps what was drawn, its
    // cancel undoes it all and, the plan left without an outline, removes the plan.
    [Fact]
    public void P01_P05_NewFloorPlanOpensInModifyModeApplyKeepsItCancelUndoesIt()
    {
        LoadRoom();
        var buttons = Object.FindObjectOfType<LibraryContentDrawer>().inspectorToolbar;
        foreach (var apply in new[] { true, false })
        {
            Press("CreateFloorPlan");
            Assert.True(RunUntil(() => (pos = Object.FindObjectsOfType<ModeledPointOfSaleItem>().Last()).IsInModifyMode, 5));
            Assert.Equal(ManipMode.ModifyItem, ManipulationsManager.GetInstance().ManipMode);
            Assert.True(buttons.apply.gameObject.activeSelf && buttons.cancel.gameObject.activeSelf);
            CommandManager.GetInstance().SetCommand<AddManipulatorCommand>(pos, 0, new ControlOutlineManipulator("outline_0"));
            var modifier = (ModeledPointOfSaleModifier)((ModifiableItemModel)pos.Model).Modifiers[0];
            Cmd($"AddControlOutlineManipulatorController( {modifier.ControlOutlines[0].Manipulator.Id}, -1, Vector3( 1, 0, 1 ) )");
            (apply ? buttons.apply : buttons.cancel).onClick.Invoke();
            Host.Frame();
            Assert.False(pos.IsInModifyMode);
            Assert.Equal(ManipMode.Select, ManipulationsManager.GetInstance().ManipMode);
            Assert.Equal(apply ? 1 : 0, modifier.ControlOutlines.Count);
        }
        Assert.Single(Object.FindObjectsOfType<ModeledPointOfSaleItem>());
    }

    // P02/M23 with the mouse, seen from above: in the draw-outline edit mode each click lays a corner (each side drawn shows its
    // measure) and a right click ends the drawing and closes the outline.
    [Fact]
    public void P02_DrawnOutlineGivesWallsFacingTheRoomAFloorAndACeiling()
    {
        LoadRoom();
        Press("CreateFloorPlan");
        Assert.True(RunUntil(() => (pos = Object.FindObjectOfType<ModeledPointOfSaleItem>()) != null && pos.IsInModifyMode, 5));
        Look(new Vector3(0, 8, 0), new Vector3(90, 0, 0));
        Object.FindObjectOfType<LORREDOR.UI.TopBar>().transform.Find("DrawOutline").GetComponent<UnityEngine.UI.Toggle>().isOn = true;   // the draw-outline edit-mode button
        Assert.Equal(EditMode.DrawOutline, UIMainController.Instance.editMode.Value);
        var camera = CameraController.Main.Camera;
        foreach (var corner in new[] { new Vector3(-2, 0, -1), new Vector3(2, 0, -1), new Vector3(2, 0, 1), new Vector3(-2, 0, 1) })
        {
            Host.MoveMouse(camera.WorldToScreenPoint(corner));
            Host.ClickMouse(0, camera.WorldToScreenPoint(corner));
        }
        Assert.Equal(new[] { "0 mm", "2 000 mm", "4 000 mm", "4 000 mm" }, Object.FindObjectsOfType<MeasureLabel>().Select(l => l.label.text).OrderBy(t => t));
        Host.ClickMouse(1, camera.WorldToScreenPoint(Vector3.zero));
        outline = ((ModeledPointOfSaleModifier)((ModifiableItemModel)pos.Model).Modifiers[0]).ControlOutlines.Single();
        m = outline.Manipulator.Id;
        Assert.True(outline.IsClosed);
        Assert.Equal(4, outline.ControlWalls.Count);
        var mesh = MeshOf(outline);
        var walls = FaceNormals(mesh, 0);
        Assert.Equal(8, walls.Length);
        var v = mesh.vertices;
        var t = mesh.GetTriangles(0);
        for (int i = 0; i < walls.Length; i++)
        {
            // each wall triangle faces the room's centre, as its vertex normals say
            var toCentre = new Vector3(0, 1.5f, 0) - outline.Transform.TransformPoint(v[t[3 * i]]);
            Assert.True(Vector3.Dot(walls[i], toCentre) > 0);
            Assert.True(Vector3.Dot(walls[i].normalized, mesh.normals[t[3 * i]]) > 0.99f);
        }
        Assert.Equal(36f, walls.Sum(n => n.magnitude), 3); // 2 x (4 + 2) m long, 3 m high
        var floor = FaceNormals(mesh, 2);
        Assert.All(floor, n => Assert.True(n.y > 0));
        Assert.Equal(8f, floor.Sum(n => n.magnitude), 3);
        Assert.All(FaceNormals(mesh, 3), n => Assert.True(n.y < 0));

        // P06: removing a controller drops its point, and the walls follow
        Cmd($"RemoveManipulatorController( {m}, 3 )");
        Assert.Equal(3, outline.ControlWalls.Count);
        Assert.Equal(4f, FaceNormals(MeshOf(outline), 2).Sum(n => n.magnitude), 3); // the floor of the 4 m x 2 m right triangle left
        Cmd($"RemoveManipulator( {pos.m_id}, 0, {m} )");
        Assert.Empty(((ModeledPointOfSaleModifier)((ModifiableItemModel)pos.Model).Modifiers[0]).ControlOutlines);
    }

    [Fact]
    public void P03_AnOpeningCutsItsItemOutOfTheWallFollowsItAndGoesAway()
    {
        DrawRoom();
        Cmd($"CreateItem(1003, Vector3(0,0.9,-1), Quaternion(0,0,0,1), {pos.m_id}, Default, false, null)");
        Item shelf = null;
        Assert.True(RunUntil(() => (shelf = SceneManager.GetInstance().GetAllNodes().OfType<Item>().FirstOrDefault(i => i.Model.GetExternalId() == "1003")) != null && shelf.IsLoaded, 10));

        Cmd($"AddModeledPosOpening( {pos.m_id}, {m}, 0, {shelf.m_id} )");
        var mesh = MeshOf(outline);
        var cut = FaceNormals(mesh, 1);
        Assert.Equal(12f - 1.2f * 1.8f, cut.Sum(n => n.magnitude), 3); // the 4 m x 3 m wall minus the 1.2 m x 1.8 m shelf
        Assert.All(cut, n => Assert.True(n.normalized.z > 0.99f)); // still facing the room
        Assert.Equal(6, mesh.GetTriangles(0).Length / 3);

        Cmd($"SetModeledPosOpeningPosition( {pos.m_id}, {m}, {shelf.m_id}, Vector3(1,0.9,-1) )");
        var xs = MeshOf(outline).GetTriangles(1).Select(i => MeshOf(outline).vertices[i].x).Distinct().OrderBy(x => x).ToArray();
        Assert.Equal(new[] { -2f, 0.4f, 1.6f, 2f }, xs.Select(x => Mathf.Round(x * 10) / 10));

        Cmd($"RemoveModeledPosOpening( {pos.m_id}, {m}, 0, {shelf.m_id} )");
        Assert.Empty(MeshOf(outline).GetTriangles(1));
        Assert.Equal(8, MeshOf(outline).GetTriangles(0).Length / 3);
    }

    [Fact]
    public void P04_LookCommandsSetHeightColourAndVisibility()
    {
        DrawRoom();
        Cmd($"SetModeledPosWallsHeight( {pos.m_id}, {m}, 2500 )");
        Assert.Equal(2.5f, MeshOf(outline).vertices.Max(p => p.y), 3);
        Assert.Equal("2500", outline.WallsHeight); // the inspector shows it as it reads it back
        Cmd($"SetModeledPosColor( {pos.m_id}, {m}, Floor, Color( 1, 0, 0 ) )");
        Assert.Equal(Color.red, outline.FloorColor);
        Cmd($"ToggleControlWallVisibility( {pos.m_id}, {m}, 1, false )");
        Assert.Equal(6, MeshOf(outline).GetTriangles(0).Length / 3);
        Cmd($"ToggleControlOutlineMeshVisibility( {pos.m_id}, {m}, false )");
        Assert.False(outline.ShowMesh);
        Cmd("Undo()");
        Assert.True(outline.ShowMesh);
    }

    // P02 with the mouse, seen from above: a double click opens the outline for edition; dragging a corner moves it, dragging
    // a wall moves both its ends, and the walls and the floor follow. A drag counts from where it began, one step (5 px or
    // more) past the press: 11 steps of 0.1 m move by 1 m.
    [Fact]
    public void P02_DraggingACornerAndAWallWithTheMouseReshapesTheRoom()
    {
        DrawRoom();
        Look(new Vector3(0, 8, 0), new Vector3(90, 0, 0));
        var inside = CameraController.Main.Camera.WorldToScreenPoint(new Vector3(0.5f, 0, 0.3f));
        Host.ClickMouse(0, inside);
        Host.ClickMouse(0, inside);
        Drag(new Vector3(2, 0, -1), new Vector3(3.1f, 0, -1), 11);
        Near(new Vector3(3, 0, -1), outline.ControlPoints[1].WorldPosition);
        Drag(new Vector3(0, 0, 1), new Vector3(0, 0, 2.1f), 11);
        Near(new Vector3(2, 0, 2), outline.ControlPoints[2].WorldPosition);
        Near(new Vector3(-2, 0, 2), outline.ControlPoints[3].WorldPosition);
        var mesh = MeshOf(outline);
        Assert.Equal(13.5f, FaceNormals(mesh, 2).Sum(n => n.magnitude), 3); // the floor: sides 5 m and 4 m, 3 m apart
        Assert.Equal(3 * (5 + Mathf.Sqrt(10) + 4 + 3), FaceNormals(mesh, 0).Sum(n => n.magnitude), 3); // the walls, 3 m high
        Cmd("Undo()");
        Assert.Equal(1f, outline.ControlPoints[3].WorldPosition.z, 3);
    }

    [Fact]
    public void P02_OutlineAndItsWallsAreSavedInTheSceneAndReadBack()
    {
        DrawRoom();
        Cmd($"ToggleControlWallVisibility( {pos.m_id}, {m}, 1, false )");
        try
        {
            SceneManager.GetInstance().Save();
            Assert.True(RunUntil(() => !SceneManager.GetInstance().IsSaving, 10));
            string xml;
            lock (Fixture.Api.Store.Sync) xml = Fixture.Api.Store.Sources["3940"];
            Assert.Contains("<ControlOutlineManipulatorController lPosition=\"2,0,-1\"><controlWall isVisible=\"false\" />", xml);

            NewPlay();
            LoadRoom();
            var read = Object.FindObjectOfType<ModeledPointOfSaleItem>();
            var readOutline = ((ModeledPointOfSaleModifier)((ModifiableItemModel)read.Model).Modifiers[0]).ControlOutlines.Single();
            Assert.True(readOutline.IsClosed);
            Assert.Equal(new[] { true, false, true, true }, readOutline.ControlWalls.Select(w => w.IsVisible));
            Assert.Equal(6, MeshOf(readOutline).GetTriangles(0).Length / 3);
            Assert.Equal(8f, FaceNormals(MeshOf(readOutline), 2).Sum(n => n.magnitude), 3);
        }
        finally
        {
            lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Sources.Remove("3940");
        }
    }

    // The modular shelf (1 m wide, 1 m high) created at (0, 0, z) under a node.
    ModularItem LoadShelf(Node parent, int z)
    {
        Cmd($"CreateItem(1007, Vector3(0,0,{z}), Quaternion(0,0,0,1), {parent.m_id}, Default, false, null)");
        ModularItem shelf = null;
        Assert.True(RunUntil(() => (shelf = Object.FindObjectOfType<ModularItem>()) != null && shelf.IsLoaded, 10));
        return shelf;
    }

    static Mesh MeshOf(Item item) => item.NodeObjects[0].GetComponent<MeshFilter>().sharedMesh;

    // D20: a modular item set in a wall as an opening is switched to the anchor mode (its controller sits in the middle of the
    // side it moves), and stretching it calls its change callbacks back: the opening's hole in the wall widens.
    [Fact]
    public void D20_AModularOpeningInAnchorModeWidensItsHoleWhenStretched()
    {
        DrawRoom();
        var shelf = LoadShelf(pos, -1);
        var right = ((ModularItemModifier)((ModifiableItemModel)shelf.Model).Modifiers[0]).Controllers.Single(c => c.Transform.name == "right");
        Cmd($"AddModeledPosOpening( {pos.m_id}, {m}, 0, {shelf.m_id} )");
        shelf.ControlMode = ControlMode.Anchor;
        Near(new Vector3(0.5f, 0.5f, -1), right.WorldPosition);
        Assert.Equal(11f, FaceNormals(MeshOf(outline), 1).Sum(n => n.magnitude), 3); // the 4 m x 3 m wall minus the 1 m x 1 m item
        Cmd($"SetTranslateControllersOffset( {right.Manipulator.Id}, Vector3( 0.3, 0, 0 ), 0, 1 )");
        Assert.Equal(10.7f, FaceNormals(MeshOf(outline), 1).Sum(n => n.magnitude), 3);
    }

    // P07: a modular window (its asset's tag_modularobject holds a left and a right controller on X) picked in the library's
    // store components while the floor plan is in modify mode and dropped on a wall becomes an opening; a double click on it
    // opens it for modification (a modular item has no Edit button of its own); dragging its right controller's sphere, seen
    // from inside the room, stretches the vertices its box holds; dragged past the left one, it stops there.
    [Fact]
    public void P07_AModularOpeningFromTheLibraryStretchesWhenItsControllerIsDragged()
    {
        DrawRoom();
        OpenFolder("Acme Beauty", "StoreComponents");
        OpenFolder("Store fixtures", "StoreComponents");
        TreeViewItemDrawer window = null;
        Assert.True(RunUntil(() => (window = Object.FindObjectsOfType<TreeViewItemDrawer>().FirstOrDefault(i => i.label.text == "Modular window")) != null, 10));
        window.select.onClick.Invoke();
        Look(new Vector3(0, 1, 0.9f), new Vector3(0, 180, 0));
        var wall = CameraController.Main.Camera.WorldToScreenPoint(new Vector3(0, 0.5f, -1));
        Host.MoveMouse(wall);
        Host.ClickMouse(0, wall);
        ModularItem shelf = null;
        Assert.True(RunUntil(() => (shelf = Object.FindObjectOfType<ModularItem>()) != null && shelf.IsLoaded && shelf.ControlMode == ControlMode.Anchor, 10));
        Host.ClickMouse(0, wall);
        Host.ClickMouse(0, wall);
        Assert.True(shelf.IsInModifyMode);
        Host.MoveMouse(CameraController.Main.Camera.WorldToScreenPoint(new Vector3(0.5f, 0.5f, -1)));   // over the right controller
        Drag(new Vector3(0.5f, 0.5f, -1), new Vector3(0.8f, 0.5f, -1));
        Assert.Equal(new[] { -0.5f, 0.8f }, MeshOf(shelf).vertices.Select(v => Mathf.Round(shelf.NodeObjects[0].transform.TransformPoint(v).x * 100) / 100).Distinct().OrderBy(x => x));
        Assert.Equal(1.3f, shelf.HierarchyAABB.Size.x, 3);
        Drag(new Vector3(0.8f, 0.5f, -1), new Vector3(-0.8f, 0.5f, -1));   // past the left controller, it stops there
        Near(new Vector3(-0.5f, 0.5f, -1), ((ModularItemModifier)((ModifiableItemModel)shelf.Model).Modifiers[0]).Controllers.Single(c => c.Transform.name == "right").WorldPosition);
    }
}
