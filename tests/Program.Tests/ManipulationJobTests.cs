using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;

// Manipulation and measuring (jobs M01–M25): typed commands on the loaded guideline 3939 (a wall shelf, node 1,
// with two products, nodes 2 and 3), picking through the custom colliders, camera views, rulers and notes.
[Collection("api")]
public class ManipulationJobTests : SceneTest
{
    public ManipulationJobTests(ApiFixture fixture) : base(fixture) { }

    CommandManager Load(string element = "GuidelineId=3939", bool v4 = false)
    {
        OpenGuideline(v4 ? Fixture.V4Session(element) : Fixture.V5Session(element));
        return CommandManager.GetInstance();
    }


    static void Run(CommandManager commands, params string[] lines)
    {
        foreach (var line in lines)
        {
            commands.SetCommand(line);
            Host.Frame();
        }
    }


    [Fact]
    public void M02_RotateTurnsTheNodesAboutTheReferenceUpAxisAndUndoRestores()
    {
        var commands = Load();
        var bottle = N(2);
        var start = bottle.transform.position;
        var pivot = N(1).GetCenter();
        Run(commands, "Rotate( 90, 1, 2 )");
        Assert.Equal(90f, bottle.transform.eulerAngles.y, 2);
        Near(pivot + Quaternion.AngleAxis(90f, Vector3.up) * (start - pivot), bottle.transform.position);
        Run(commands, "Undo()");
        Near(start, bottle.transform.position);
        Assert.Equal(0f, bottle.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void M03_RotateAxisStepsTheUpAxisMapping()
    {
        var commands = Load();
        Run(commands, "Select( 2 )", "RotateAxis()");
        Assert.Equal(UpAxisMapping.Bottom, ((Item)N(2)).Model.UpAxisMapping);
        Run(commands, "Undo()");
        Assert.Equal(UpAxisMapping.Up, ((Item)N(2)).Model.UpAxisMapping);
    }

    [Fact]
    public void M04_M05_M09_ScaleUniformScaleAndPutToScaleMultiplyTheAssetScale()
    {
        var commands = Load();
        Run(commands, "Select( 2 )", "Scale( Vector3(2, 1, 1) )");
        Near(new Vector3(2, 1, 1), N(2).AssetLocalScale);
        Run(commands, "UniformScale( 2 )");
        Near(new Vector3(4, 2, 2), N(2).AssetLocalScale);
        Run(commands, "Undo()", "Undo()");
        Near(Vector3.one, N(2).AssetLocalScale);
        Run(commands, "PutToScale( 3, 0.5 )");
        Near(0.5f * Vector3.one, N(3).AssetLocalScale);
    }

    [Fact]
    public void M07_AlignPutsTheSelectedSidesInOnePlane()
    {
        var commands = Load();
        var start = N(3).transform.position;
        Run(commands, "Select( 2 )", "AddToSelection( 3 )", "Align( ALIGN_SIDES, left )");
        Assert.Equal(N(2).HierarchyAABB.min.x, N(3).HierarchyAABB.min.x, 3);
        Assert.NotEqual(start.x, N(3).transform.position.x, 3);
        Run(commands, "Undo()");
        Near(start, N(3).transform.position);
    }

    [Fact]
    public void M16_M17_RulerMeasuresIsRedrawnRemovedAndRestored()
    {
        var commands = Load();
        Run(commands, "AddRuler( 7, Vector3(0,1,0), Vector3(0,0,-1), 1, Vector3(0.5,1,0), Vector3(0,0,-1), 1 )");
        var ruler = HUDRuler.GetRuler(7);
        Assert.Equal(0.5f, ruler.Length, 3);
        Assert.Equal("ruler_" + HUDRuler.FormatMeasure(0.5f), ruler.name);
        Run(commands, "SetRulerMeasureDrawing( 7, true, Vector3(0,0.1,0), Vector3(0,0.1,0) )");
        Assert.True(ruler.IsMeasureDrawing);
        Run(commands, "RemoveRuler( 7 )");
        Assert.True(ruler.IsDeleted);
        Run(commands, "Undo()");
        Assert.False(ruler.IsDeleted);
    }

    // A measure drawing between two nodes is redrawn once a node moves, as the screenshoter redraws it.
    [Fact]
    public void M17_AMeasureDrawingRulerFollowsAMovedNode()
    {
        var commands = Load();
        Run(commands, "AddRuler( 8, Vector3(0,1,0), Vector3(0,0,-1), 1, Vector3(0.5,1,0), Vector3(0,0,-1), 2 )",
            "SetRulerMeasureDrawing( 8, true, Vector3(0,0.1,0), Vector3(0,0.1,0) )");
        N(2).transform.position += new Vector3(0.2f, 0, 0);
        HUDRuler.UpdateAndDrawAllLinesNow();
        Assert.True(HUDRuler.GetRuler(8).IsMeasureDrawing);
    }

    [Fact]
    public void M15_CameraWayPointsAreAddedOrderedRenamedAndRemoved()
    {
        var commands = Load();
        var camera = (AnimatedCameraController)CameraController.Main;
        Run(commands, "AddCameraWayPoint( 0, front, Vector3(0,1,-3), Vector3(10,0,0), 60, 0.1 )",
            "AddCameraWayPoint( 1, side, Vector3(3,1,0), Vector3(10,-90,0), 50, 0.1 )", "MoveCameraWayPoint( 1, 0 )");
        var wayPoints = camera.GetAnimWaypoints();
        Assert.Equal(new[] { "side", "front" }, wayPoints.Select(w => w.name).ToArray());
        commands.SetCommand<SetCameraWayPointNameCommand>(wayPoints[0], "right");
        commands.SetCommand<RemoveCameraWayPointCommand>(wayPoints[1]);
        Host.Frame();
        Assert.Equal(new[] { "right" }, camera.GetAnimWaypoints().Select(w => w.name).ToArray());
    }

    [Fact]
    public void M12_RayCastHitsTheNearestFrontFaceThroughTheCollidersBVH()
    {
        Load();
        var bottle = N(3).GetCenter();   // the placeholder bottle stands inside the placeholder shelf box (z in -0.2..0.2)
        var collisions = CollisionManager.GetInstance();
        Assert.True(collisions.RayCast(new Ray(bottle + new Vector3(0, 0, -2), Vector3.forward), out var hit, 10f, ~0));
        Assert.Same(N(1), hit.transform.GetComponentInParent<Node>());
        Assert.Equal(1.8f, hit.distance, 3);
        Assert.True(collisions.RayCast(new Ray(bottle + new Vector3(0, 0, -0.15f), Vector3.forward), out hit, 10f, ~0));
        Assert.Same(N(3), hit.transform.GetComponentInParent<Node>());
        Assert.Equal(0.15f - N(3).GetExtents().z, hit.distance, 3);
    }

    [Fact]
    public void M06_PushPullStretchesOneItemAndKeepsItsChildrenInPlace()
    {
        var commands = Load();
        var bottle = N(2).transform.position;
        Run(commands, "Select( 1 )", "PushPull( 1, Vector3(0.1,0,0), Vector3(0.3,0,0), Vector3(1.5,1,1) )");
        Near(new Vector3(1.5f, 1, 1), N(1).AssetLocalScale);
        Near(new Vector3(0.1f, 0, 0), N(1).transform.position);
        Near(bottle, N(2).transform.position);
        Run(commands, "Undo()");
        Near(Vector3.one, N(1).AssetLocalScale);
        Near(Vector3.zero, N(1).transform.position);
    }

    [Fact]
    public void M13_FocusFramesTheSceneFromTheChosenView()
    {
        Load();
        var camera = CameraController.Main;
        camera.FocusOnScene(CameraController.ViewOrientation.Left, false);
        Host.Frame();
        Near(new Vector3(0, 90, 0), camera.Transform.rotation.eulerAngles);
        var shelf = camera.Camera.WorldToScreenPoint(N(1).GetCenter());
        Assert.True(Mathf.Abs(shelf.x / Screen.width - 0.5f) < 0.05f && Mathf.Abs(shelf.y / Screen.height - 0.5f) < 0.05f && shelf.z > 0, shelf.ToString());
    }

    [Fact]
    public void M08_DistributeSpacePutsOverlappingProductsSideBySideAndUndoRestores()
    {
        var commands = Load();
        // both bottles (extents 0.02 deep) stand at z 0: along the left side's spacing axis (forward) they overlap, so
        // the second is set right behind the first, 0.02 + 0.02 further
        Run(commands, "Select( 2 )", "AddToSelection( 3 )", "DistributeSpace( left, false )");
        Near(new Vector3(0.2f, 0.3f, 0.04f), N(3).transform.position);
        Near(new Vector3(-0.2f, 0.3f, 0), N(2).transform.position);
        Run(commands, "Undo()");
        Near(new Vector3(0.2f, 0.3f, 0), N(3).transform.position);
    }

    [Fact]
    public void M18_AddNoteV2PutsALetteredNoteOnTheNodeRemoveNoteV2DeletesItAndUndoRestores()
    {
        var commands = Load();
        Run(commands, "AddNoteV2( 2, Vector3(0,0.3,0) )");
        var note = HUDNoteV2Manager.Instance.GetAllNotes().Single();
        Assert.Equal(("note_0", "A"), (note.name, note.Model.Label));
        Assert.Same(N(2), note.Model.ParentNode);
        Run(commands, "RemoveNoteV2( note_0 )");
        Assert.True(note.IsDeleted);
        Run(commands, "Undo()");
        Assert.False(note.IsDeleted);
        Run(commands, "Undo()");
        Assert.True(note.IsDeleted);
    }

    [Fact]
    public void M18_AddNoteV2OnAnUnknownNodeMakesAFreeNote()
    {
        var commands = Load();
        Run(commands, "AddNoteV2( 999, Vector3(0,0.3,0) )");
        Assert.Null(HUDNoteV2Manager.Instance.GetAllNotes().Single().Model.ParentNode);
    }

    [Fact]
    public void M14_TheWalkModeWalksAndStrafesTheCameraOnTheArrowKeys()
    {
        Load();
        var camera = Camera.main.transform;
        camera.position = new Vector3(0, 1.5f, -4);   // 3939's authoring view: above the floor (y 0), off the shelf
        GuidelineUIManager.GetInstance().SetWalkCameraMode();
        Vector3 Walk(KeyCode key, int frames = 10) { for (int i = 0; i < frames; i++) Host.PressKeys(key); return camera.position; }
        var start = Walk(KeyCode.None);   // the mode takes its place first
        var forward = Walk(KeyCode.UpArrow);   // the camera looks along +z: 10 frames of 1/60 s at 2 m/s walk 1/3 m
        Assert.True(Mathf.Abs(forward.z - start.z - 1f / 3) < 1e-3f && Mathf.Abs(forward.x - start.x) < 1e-3f, $"{start} → {forward}");
        var left = Walk(KeyCode.LeftArrow);   // and at 1.5 m/s strafe 0.25 m
        Assert.True(Mathf.Abs(forward.x - left.x - 0.25f) < 1e-3f && Mathf.Abs(forward.z - left.z) < 1e-3f, $"{forward} → {left}");
        Assert.True(Mathf.Abs(left.z - Walk(KeyCode.DownArrow).z - 1f / 3) < 1e-3f);
        camera.position = new Vector3(0, -2, -4);   // under the floor: the floor probe climbs to it and stands the walker on it,
        Assert.True(Mathf.Abs(Walk(KeyCode.None, 30).y - 1) < 0.05f, camera.position.ToString());   // its 2 m capsule's centre 1 m up
    }

    [Fact]
    public void M19_TheNoteWindowShowsTheEditedCommentColoursAndSizeAndMinimizesToItsBubble()
    {
        Run(Load(), "AddNoteV2( 2, Vector3(0,0.3,0) )");
        var note = (LORREDOR.UI.NoteWindow)HUDNoteV2Manager.Instance.GetAllNotes().Single();
        Host.Frame();   // Start
        var edits = note.Controller;   // what the edit panel calls
        edits.ShowComment(true);
        edits.SetComment("Restock on Monday");
        edits.SetBackgroundColor(Color.yellow);
        edits.SetFontColor(Color.blue);
        edits.SetTextSize(LORREDOR.Displayer.Note.Size.Large);
        Assert.True(note.comment.gameObject.activeSelf);
        Assert.Equal(("Restock on Monday", Color.blue, 18), (note.comment.text, note.comment.color, note.comment.fontSize));
        Assert.Equal(Color.yellow, note.minimized.GetComponent<UnityEngine.UI.Image>().color);   // the hidden bubble too
        note.minimize.onClick.Invoke();
        Assert.Equal((true, false, true), (note.minimized.gameObject.activeSelf, note.enlarged.activeSelf, note.Model.IsMinimized));
        note.minimized.onClick.Invoke();
        Assert.True(note.enlarged.activeSelf);
    }

    [Fact]
    public void M24_SetTranslateControllerPositionMovesTheControlPointTheOutlineFollowsAndUndoRestores()
    {
        var commands = Load("GuidelineId=3940");
        var (pos, outline) = DrawFloorPlan();
        Run(commands, $"SetTranslateControllerPosition( {outline.Id}, 1, Vector3( 3, 0, -1 ) )");
        var corner = (LORREDOR.Manipulation.Controller.BaseTranslateController)outline.Controllers[1];
        Near(new Vector3(3, 0, -1), corner.ControlledTransformPosition);
        float RoomRight() => pos.GetComponentsInChildren<MeshFilter>().SelectMany(f => f.sharedMesh?.vertices ?? new Vector3[0]).Max(v => v.x);
        Assert.Equal(3f, RoomRight(), 3);   // the walls, told by the controller, were rebuilt to the moved corner
        Run(commands, "Undo()");
        Near(new Vector3(2, 0, -1), corner.ControlledTransformPosition);
        Assert.Equal(2f, RoomRight(), 3);
    }

    // A V4 guideline opened with write access starts the turnover controller, which fetches the datasets; the import
    // dialog then hands it the chosen dataset and dates (2026) once the typed commands ran.
    LORREDOR.Displayer.Turnover.TurnoverController LoadTurnover(string commands = "")
    {
        Load(v4: true);
        Console(commands);
        var turnover = LORREDOR.Displayer.Turnover.TurnoverController.GetInstance();
        RunUntil(() => false, 1);   // the datasets' answer
        turnover.FetchData("{\"datasetId\":\"1\",\"dates\":{\"startDate\":\"1767225600\",\"endDate\":\"1798761600\"}}");
        return turnover;
    }

    [Fact]
    public void M20_TurnoverColoursTheSoldProductsByTheirGradientColour()
    {
        var turnover = LoadTurnover("CreateItem(1008, Vector3(0.4,0.3,0), Quaternion(0,0,0,1), 1, Default, false, null)\n");   // a scarf on the shelf
        turnover.ShowColors.Value = true;
        var bottle = N(2).NodeObjects.Single().Renderer.materials.Single();
        var scarf = N(4).NodeObjects.First(o => o.Renderer != null).Renderer.materials[0];
        Assert.True(RunUntil(() => bottle.HasProperty("_ColorOverlay") && scarf.HasProperty("_ColorOverlay"), 5));
        Assert.Equal(new Color(1, 0, 0, 0.5f), bottle.GetColor("_ColorOverlay"));   // SER-30, the best seller (7800): red
        Assert.Equal(new Color(118 / 255f, 137 / 255f, 0, 0.5f), scarf.GetColor("_ColorOverlay"));   // SCA-01: 3600 / 7800 of the way to red
        var overlay = GraphicsManager.GetInstance().m_diffuseColorOverlayShader;
        Assert.DoesNotContain(N(1).NodeObjects.SelectMany(o => o.Renderer.materials), m => m.shader == overlay);   // furniture is not sold
        turnover.ShowColors.Value = false;
        Assert.NotSame(overlay, bottle.shader);
    }

    [Fact]
    public void M22_ADrawnZoneGetsItsProductsFootprintAndShareAndIsRenamedAndRemoved()
    {
        var turnover = LoadTurnover();
        turnover.RegisterNewZone();
        var zone = turnover.GetZones().Single();
        turnover.EditZone(zone.id);
        Assert.Equal(ManipMode.Zone, ManipulationsManager.GetInstance().ManipMode);
        // the Zone mode's clicks: a floor square round the shelf and its two bottles; the shelf (furniture) has no sales
        turnover.SetEditedZonePoints(new List<Vector3> { new Vector3(-0.5f, 0, -0.1f), new Vector3(0.5f, 0, -0.1f), new Vector3(0.5f, 0, 0.1f), new Vector3(-0.5f, 0, 0.1f) });
        Assert.Equal(new[] { N(2), N(3) }, zone.Nodes.OrderBy(n => n.m_id));
        var footprint = Object.FindObjectsOfType<MeshFilter>().Single(f => f.name == zone.name).sharedMesh;
        Assert.Equal((4, 2), (footprint.vertexCount, footprint.triangles.Length / 3));
        Assert.True(RunUntil(() => zone.percent == 65f, 5));   // SER-30's 7800 of the 12000 sold in 2026
        turnover.RenameZone(zone.id, "Window");
        Assert.Equal("Window", zone.name);
        turnover.RemoveZone(zone.id);
        Assert.Empty(turnover.GetZones());
    }
}
