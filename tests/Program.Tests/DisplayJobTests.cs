/*
 * Scene tests open a guideline session, drive the Displayer through typed commands written to
 * Console, and check nodes looked up by id with N, along with the managers' singletons and the API
 * server's store. Every read or write of the store holds its Sync lock. Tests that change a stored
 * source, asset or save count take a copy first, and those that overwrite a source or remove an
 * asset put it back in a finally block. Async work such as saving, flushing or loading models is
 * awaited with RunUntil. Tests in the "api" xUnit collection never run in parallel with each
 * other, and they share one fixture and store.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The Displayer scene core: the start loads guideline 3939 (a wall shelf 1003 holding products 2 and 3, both
// catalog item 1001), then typed commands edit it, as the Player's console does.
[Collection("api")]
public class DisplayJobTests : SceneTest
{
    public DisplayJobTests(ApiFixture fixture) : base(fixture) { }

    void Load(string session)
    {
        OpenGuideline(session);
    }



    /// <summary>
    /// Looks up the stored source text of a guideline while holding the store's lock.
    /// </summary>
    static string SourceOf(string guidelineId, LorredorApi.Server api)
    {
        lock (api.Store.Sync) return api.Store.Sources[guidelineId];
    }

    /// <summary>
    /// The same guideline is loaded through a V5 and a V4 session and must give the same scene.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void B04_D03_TheStartLoadsTheGuidelineWithItsItems(bool isV5)
    {
        Load(isV5 ? Fixture.V5Session() : Fixture.V4Session());
        // Node 1 is the shelf, and nodes 2 and 3 hang under it.
        var shelf = N(1) as Item;
        Assert.Equal("1003", shelf.Model.GetExternalId());
        Assert.Same(shelf, N(2).Parent);
        Assert.Same(shelf, N(3).Parent);
        // Product 3's pose is relative to the shelf; the yaw is compared to 3 decimal places.
        Assert.Equal(new Vector3(0.2f, 0.3f, 0f), N(3).transform.localPosition);
        Assert.Equal(90f, N(3).transform.localEulerAngles.y, 3);
        // A renderer under each node shows its model has loaded.
        Assert.All(new[] { 1, 2, 3 }, id => Assert.NotNull(N(id).GetComponentInChildren<Renderer>()));
        Assert.True(LORREDOR.UI.Interface.UIMainController.Instance.uiEnabled.Value);
    }

    [Fact]
    public void B09_B10_TypedCommandsHelpAndErrors()
    {
        Load(Fixture.V5Session());
        // One call can feed several lines. A bare "Select" prints its usage, and an unknown name
        // prints an error, while the output still lists every command.
        var help = Console("help\nSelect\nFoo()\n");
        Assert.Contains("CreateItem", help);
        Assert.Contains("Usage : Select( node : Node )", help);
        Assert.Contains("[ERROR] Unknown command : \"Foo\"", help);
        // A value that cannot be read in a Vector3 argument prints the usage of the command.
        Assert.Contains("Usage : AddNoteV2( parentNode : Node, position : Vector3 )", Console("AddNoteV2( 2, Vector3(0,x,0) )\n"));
        Console("Select(2)\n");
        Assert.Equal(new[] { N(2) }, ManipulationsManager.GetInstance().SelectedNodes);
    }

    [Fact]
    public void D28_B12_DeleteUndoRedo()
    {
        Load(Fixture.V5Session());
        // Delete(false) only marks the node deleted, so the node object stays and Undo can clear
        // the flag.
        Console("Select(2)\nDelete(false)\n");
        Assert.True(N(2).IsDeleted);
        Console("Undo()\n");
        Assert.False(N(2).IsDeleted);
        Console("Redo()\n");
        Assert.True(N(2).IsDeleted);
    }

    [Fact]
    public void D25_CreateItemLoadsTheCatalogItemAndUndoDeletesIt()
    {
        Load(Fixture.V5Session());
        var before = SceneManager.GetInstance().GetAllNodes().Count;
        Console("CreateItem(1001, Vector3(0,0.3,0), Quaternion(0,0,0,1), 1, Default, false, null)\n");
        // The new item is taken to be the one with the highest id.
        var created = SceneManager.GetInstance().GetAllNodes().OfType<Item>().OrderBy(n => n.m_id).Last();
        Assert.Equal(before + 1, SceneManager.GetInstance().GetAllNodes().Count);
        Assert.Equal("1001", created.Model.GetExternalId());
        // The parent argument 1 puts the new item on the shelf.
        Assert.Same(N(1), created.Parent);
        Assert.NotNull(created.GetComponentInChildren<Renderer>());
        Console("Undo()\n");
        // Undoing a creation marks the item deleted rather than removing it from the node list.
        Assert.True(created.IsDeleted);
    }

    [Fact]
    public void D35_DropAtMovesTheSelectionAndUndoRestoresIt()
    {
        Load(Fixture.V5Session());
        var start = N(2).transform.position;
        // Only X is checked: 0.4 comes from the drop position.
        Console("Select(2)\nDropAt(1, Vector3(0.4,0.3,0), Vector3(0,0,1), Vector3(1,0,0), 2, Default)\n");
        Assert.Equal(0.4f, N(2).transform.position.x, 3);
        Console("Undo()\n");
        // Undo restores the exact start position, not an approximation.
        Assert.Equal(start, N(2).transform.position);
    }

    [Fact]
    public void D31_D32_D33_HideLockAndSelect()
    {
        Load(Fixture.V5Session());
        Console("Select(2)\nAddToSelection(3)\nRemoveFromSelection(2)\n");
        Assert.Equal(new[] { N(3) }, ManipulationsManager.GetInstance().SelectedNodes);
        Console("HideSelection()\n");
        Assert.False(N(3).IsVisible);
        Console("UnhideAll()\nSelect(2)\nHideOthers()\n");
        // HideOthers also hides node 1, the shelf holding the selection.
        Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(id => N(id).IsVisible));
        // Node 2 is still selected from the previous line, so Lock acts on it.
        Console("UnhideAll()\nLock()\n");
        Assert.True(N(1).IsVisible && N(3).IsVisible);
        Assert.True(((Item)N(2)).Model.IsLocked);
        Console("UnlockAll()\n");
        Assert.False(((Item)N(2)).Model.IsLocked);
    }

    [Fact]
    public void D30_GroupAndUngroup()
    {
        Load(Fixture.V5Session());
        Console("Select(2)\nAddToSelection(3)\nGroup()\n");
        Assert.True(N(2).IsInGroup);
        // Grouping links the nodes through their references; Ungroup clears the flag on both.
        Assert.Contains(N(3).Reference, N(2).GroupNodeRefs);
        Console("Ungroup()\n");
        Assert.False(N(2).IsInGroup);
        Assert.False(N(3).IsInGroup);
    }

    [Fact]
    public void B13_MacroIsOneUndoableCommand()
    {
        Load(Fixture.V5Session());
        // Everything between BeginMacro and EndMacro counts as one command, so a single Undo shows
        // both nodes again.
        Console("BeginMacro()\nSelect(2)\nHideSelection()\nSelect(3)\nHideSelection()\nEndMacro()\n");
        Assert.False(N(2).IsVisible);
        Assert.False(N(3).IsVisible);
        Console("Undo()\n");
        Assert.True(N(2).IsVisible);
        Assert.True(N(3).IsVisible);
    }

    [Fact]
    public void D39_Import3dGuidelineAddsItsItemsAndUndoRemovesThem()
    {
        Load(Fixture.V5Session());
        // The loaded guideline is imported into itself at (1,0,0). The new nodes have ids above 3:
        // one shelf 1003 and two products 1001.
        Console("Import3dGuideline(3939, Vector3(1,0,0), null)\n");
        var imported = SceneManager.GetInstance().GetAllNodes().Where(n => n.m_id > 3).OfType<Item>().ToList();
        Assert.Equal(3, imported.Count);
        Assert.Equal(new[] { "1001", "1001", "1003" }, imported.Select(i => i.Model.GetExternalId()).OrderBy(x => x));
        Console("Undo()\n");
        Assert.All(imported, i => Assert.True(i.IsDeleted));
    }

    [Fact]
    public void D06_D07_D09_D24_SaveStoresTheSourceThatTheNextLoadReads()
    {
        // The stored source is overwritten by Save, so the original is kept and written back in
        // the finally block for the other tests.
        var original = SourceOf("3939", Fixture.Api);
        try
        {
            Load(Fixture.V5Session());
            Console("Select(3)\nDelete(false)\n");
            Assert.True(CommandManager.GetInstance().IsSceneAltered);
            SceneManager.GetInstance().Save();
            // Save completes asynchronously; the wait lasts until the stored source has changed
            // and the scene no longer counts as altered.
            Assert.True(RunUntil(() => SourceOf("3939", Fixture.Api) != original && !CommandManager.GetInstance().IsSceneAltered));
            var saved = SourceOf("3939", Fixture.Api);
            Assert.Contains("externalId=\"1003\"", saved);
            // Product 2 is saved with furnitureId 1, its shelf.
            Assert.Matches("<Product internalId=\"2\"[^>]* furnitureId=\"1\"", saved);
            NewPlay();
            // The next load reads the saved source, where product 3 is missing or marked deleted.
            Load(Fixture.V5Session());
            Assert.NotNull(N(2));
            Assert.True(N(3) == null || N(3).IsDeleted);
        }
        finally
        {
            lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Sources["3939"] = original;
        }
    }

    [Fact]
    public void B11_B14_ACommandLogReplaysInOrderAndAltersTheScene()
    {
        Load(Fixture.V5Session());
        Assert.False(CommandManager.GetInstance().IsSceneAltered);
        // The command log runs during the next frame, in order, and hiding makes the scene count
        // as altered.
        CommandManager.GetInstance().SetCommandLog("Select(2)\nHideSelection()\nSelect(3)\n");
        Host.Frame();
        Assert.False(N(2).IsVisible);
        Assert.Equal(new[] { N(3) }, ManipulationsManager.GetInstance().SelectedNodes);
        Assert.True(CommandManager.GetInstance().IsSceneAltered);
    }

    // B14: a read-only session never unblocks the commands altering the scene; the selection commands still run.
    [Fact]
    public void B14_AReadOnlySessionRefusesCommandsAlteringTheScene()
    {
        var logs = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
        // Session parameters are appended with the "|_|" separator.
        Load(Fixture.V5Session() + "|_|ReadOnly=true");
        Console("Select(2)\nHideSelection()\nAddToSelection(3)\n");
        Assert.True(N(2).IsVisible);
        // The hide is refused and logged, while the selection commands around it still run.
        Assert.Contains(logs, l => l.EndsWith("] Block command altering scene : HideSelection. \n"));
        Assert.Equal(new[] { N(2), N(3) }, ManipulationsManager.GetInstance().SelectedNodes);
        Assert.False(CommandManager.GetInstance().IsSceneAltered);
    }

    [Fact]
    public void B15_TheActionLogIsFlushedToTheServer()
    {
        Load(Fixture.V5Session());
        Console("Select(2)\nHideSelection()\n");
        // The flush reaches the store asynchronously, where the wait finds an action log for
        // element 3939 that contains the hide.
        CommandManager.GetInstance().FlushCommandLog(true);
        Assert.True(RunUntil(() =>
        {
            lock (Fixture.Api.Store.Sync)
                return Fixture.Api.Store.ActionLogs.Any(l => l.ElementId == "3939" && l.Actions.Any(a => a.Contains("HideSelection()")));
        }));
    }

    [Fact]
    public void D34_StarifyMarksTheSelectionWithAStar()
    {
        Load(Fixture.V5Session());
        Console("Select(2)\nStarifySelection(true)\n");
        // Exactly one star exists after starring node 2; Undo marks it deleted.
        var star = Assert.Single(HUDStarItemIconsController.Instance.GetAllStarIcons());
        Assert.False(star.IsDeleted);
        Console("Undo()\n");
        Assert.True(star.IsDeleted);
    }

    [Fact]
    public void B06_AutoSaveSessionSavesTheLoadedGuidelineAndQuits()
    {
        var original = SourceOf("3939", Fixture.Api);
        int saves;
        // Only saves made after this count are examined.
        lock (Fixture.Api.Store.Sync) saves = Fixture.Api.Store.Saves.Count;
        try
        {
            // With autoSaveSourceV5 the session saves and then requests a quit; the wait limit is
            // 30.
            Load(Fixture.V5Session() + "|_|autoSaveSourceV5=true");
            Assert.True(RunUntil(() => Host.QuitRequested, 30));
            Assert.Equal(0, Host.ExitCode);
            // Exactly one new save was made, and it is for 3939.
            lock (Fixture.Api.Store.Sync) Assert.Equal("3939", Fixture.Api.Store.Saves.Skip(saves).Single().ElementId);
        }
        finally
        {
            lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Sources["3939"] = original;
        }
    }

    // A composite holding 1001 at (-1,0,0) and the composite 1005 at (1,0,0): 1005's source is loaded too, its parts at its place.
    [Fact]
    public void D04_ACompositeSessionLoadsTheItemsOfItsSource()
    {
        string id;
        // The composite's source holds two children: catalog item 1001 and the composite 1005.
        lock (Fixture.Api.Store.Sync) id = (string)Fixture.Api.Store.CreateComposite("<Document><children><Product internalId=\"0\" externalId=\"1001\" translate=\"-1,0,0\" />" +
            "<CompositeObject3D internalId=\"1\" externalId=\"1005\" translate=\"1,0,0\" /></children></Document>", null, "3939")["id"];
        Load(Fixture.V5Session("ItemId=" + id));
        Near(new Vector3(-1, 0, 0), N(0).transform.position);
        // 1005's parts load asynchronously; the wait lasts until both appear under node 1.
        Assert.True(RunUntil(() => N(1).Children.OfType<GenericItem>().Count() == 2));
        var parts = N(1).Children.OfType<Item>().ToList();
        Assert.Equal(new[] { "1001", "1002" }, parts.Select(p => p.Model.GetExternalId()));
        // 1005's parts sit 0.05 either side of their composite: 1 - 0.05 = 0.95 and 1 + 0.05 =
        // 1.05.
        Near(new Vector3(0.95f, 0, 0), parts[0].transform.position);
        Near(new Vector3(1.05f, 0, 0), parts[1].transform.position);
    }

    [Fact]
    public void D27_ReplaceSwapsTheSelectedItemAtItsPlace()
    {
        Load(Fixture.V5Session());
        // The shelf is first given a pose with a non-identity rotation, so keeping the pose in the
        // replacement is a real check.
        Console("Select(1)\nDropAt(-1, Vector3(1,0,0.5), Vector3(0,1,0), Vector3(0,0,1), 1, Default)\n");
        var poses = new[] { 1, 2, 3 }.Select(id => (N(id).transform.position, N(id).transform.rotation)).ToList();
        Console("Replace(1002)\n");
        var replacement = SceneManager.GetInstance().GetAllNodes().OfType<Item>().Single(i => !i.IsDeleted && i.Model.GetExternalId() == "1002");
        Assert.Equal(poses[0], (replacement.transform.position, replacement.transform.rotation));
        Assert.True(N(1).IsDeleted);
        // The shelf's products move to the replacement.
        Assert.All(new[] { 2, 3 }, id => Assert.Same(replacement, N(id).Parent));
        Console("Undo()\n");
        Assert.True(replacement.IsDeleted);
        Assert.False(N(1).IsDeleted);
        Assert.All(new[] { 2, 3 }, id => Assert.Same(N(1), N(id).Parent));
        // After Undo all three nodes are back within 1e-4 in position and 0.01° in rotation.
        Assert.All(new[] { 1, 2, 3 }, id => Assert.True((N(id).transform.position - poses[id - 1].position).magnitude < 1e-4f && Quaternion.Angle(N(id).transform.rotation, poses[id - 1].rotation) < 0.01f));
    }

    [Fact]
    public void D08_SaveSelectionAsCompositeStoresTheSelectedItems()
    {
        Load(Fixture.V5Session());
        Console("Select(2)\nAddToSelection(3)\n");
        int before;
        lock (Fixture.Api.Store.Sync) before = Fixture.Api.Store.CompositeSources.Count;
        SceneManager.GetInstance().SaveSelectionAsComposite();
        // Saving the selection is asynchronous; the wait lasts until a new composite source
        // appears.
        Assert.True(RunUntil(() => { lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.CompositeSources.Count > before; }));
        string xml;
        lock (Fixture.Api.Store.Sync) xml = Fixture.Api.Store.CompositeSources.Values.Last();
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(xml, "<Product [^>]*externalId=\"1001\"").Count);
    }

    [Fact]
    public void D17_D36_BreakCompositeMovesItsPartsUp()
    {
        Load(Fixture.V5Session());
        Console("CreateItem(1005, Vector3(-2,0,1), Quaternion(0,0,0,1), null, Default, false, null)\n");
        var composite = SceneManager.GetInstance().GetAllNodes().OfType<Composite3dItem>().Single();
        // The composite at (-2,0,1) puts its parts at -2 - 0.05 = -2.05 and -2 + 0.05 = -1.95 on
        // X.
        Assert.True(RunUntil(() => composite.Children.OfType<GenericItem>().Count() == 2));
        var parts = composite.Children.OfType<GenericItem>().ToList();
        Assert.Equal(new[] { "1001", "1002" }, parts.Select(p => ((Item)p).Model.GetExternalId()));
        Near(new Vector3(-2.05f, 0, 1), parts[0].transform.position);
        Near(new Vector3(-1.95f, 0, 1), parts[1].transform.position);
        Console($"Select({composite.m_id})\nBreakComposite()\n");
        Assert.True(composite.IsDeleted);
        // Breaking deletes the composite and moves its parts out from under it, without deleting
        // them.
        Assert.All(parts, p => Assert.False(p.IsDeleted || p.Parent == composite));
        Console("Undo()\n");
        Assert.False(composite.IsDeleted);
        Assert.All(parts, p => Assert.Same(composite, p.Parent));
    }

    [Fact]
    public void D23_TheBackgroundToggleShowsAndHidesTheFloor()
    {
        Load(Fixture.V5Session());
        // The background toggle drives FloorItem.Show.
        LORREDOR.UI.Interface.UIMainController.Instance.TriggerToggle(LORREDOR.UI.Interface.ToggleName.ShowBackground, false);
        Assert.False(FloorItem.Instance.Show);
        LORREDOR.UI.Interface.UIMainController.Instance.TriggerToggle(LORREDOR.UI.Interface.ToggleName.ShowBackground, true);
        Assert.True(FloorItem.Instance.Show);
    }

    [Fact]
    public void D26_ImportItemsLaysTheRequestedQuantitiesOnASlab()
    {
        Load(Fixture.V5Session());
        var before = SceneManager.GetInstance().GetAllNodes().Count;
        // The list separates entries with ';' and parts with '-', and the three items that come
        // out show quantities 2 and 1. The second line fails on the unknown surface name, so only
        // one slab exists afterwards.
        var output = Console("ImportItems(1001-2-1001;1002-1-1002, FlatSurface)\nImportItems(1001, Slab)\n");
        var slab = SceneManager.GetInstance().GetAllNodes().OfType<InternalItem>().Single();
        var items = slab.Children.OfType<Item>().ToList();
        Assert.Equal(new[] { "1001", "1001", "1002" }, items.Select(i => i.Model.GetExternalId()).OrderBy(x => x));
        Assert.True(slab.transform.position.z < -0.4f);   // in front of the shelf (z -0.2 .. 0.2)
        Assert.All(items, i => Assert.True(Mathf.Abs(i.transform.position.x - slab.transform.position.x) <= 0.6f && Mathf.Abs(i.transform.position.z - slab.transform.position.z) <= 0.1f));
        Assert.Equal(3, items.Select(i => Mathf.Round(i.transform.position.z * 100)).Distinct().Count());   // one row, 4 cm apart
        Assert.Contains("[ERROR] Error parsing simple type value : Slab", output);
        // Wall: the scarf (hanging variant) and the blisters hang on the holders of a new wall
        Console("ImportItems(1008-1-1008;1009-2-1009, Wall)\n");
        // The wall is the other internal node directly under the root, and the hung items sit on
        // holder nodes under it.
        var wall = SceneManager.GetInstance().GetAllNodes().OfType<InternalItem>().Single(n => n != slab && n.Parent == SceneManager.GetInstance().GetRootNode());
        var hung = SceneManager.GetInstance().GetAllNodes().OfType<Item>().Where(i => i.Parent is InternalItem holder && holder.Parent == wall).ToList();
        Assert.Equal(new[] { "1008", "1009", "1009" }, hung.Select(i => i.Model.GetExternalId()).OrderBy(x => x));
        // Undo removes the wall import, and a later command on the same input still runs.
        Console("Undo()\nCreateItem(1001, Vector3(3,0,0), Quaternion(0,0,0,1), null, Default, false, null)\n");
        Assert.True(wall.IsDeleted);
        Assert.Contains(SceneManager.GetInstance().GetAllNodes().OfType<Item>(), i => i.Model.GetExternalId() == "1001" && (i.transform.position - new Vector3(3, 0, 0)).magnitude < 1e-3f);   // later commands still run
    }

    [Fact]
    public void D26_AnImportWhoseItemFailsToLoadStillEnds()
    {
        Load(Fixture.V5Session());
        byte[] bundle;
        // Removing the asset makes the model of 1009 fail to load; the finally block puts it back.
        lock (Fixture.Api.Store.Sync) { bundle = Fixture.Api.Store.Assets["506"]; Fixture.Api.Store.Assets.Remove("506"); }   // 1009's model
        try
        {
            Console("ImportItems(1009-2-1009, FlatSurface)\n");
            // The import must not stay waiting for a synchronized command end when its item fails.
            Assert.False(CommandManager.GetInstance().IsWaitingForSynchronizedCommandEnd);
        }
        finally
        {
            lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Assets["506"] = bundle;
        }
    }

    // Catalog item 1008's model is "all in one": two laid meshes and one hanging mesh (shape_f, shape_h) → three variants.
    [Fact]
    public void D18_D37_AMultiShapeItemStepsThroughItsVariantsAndUndoStepsBack()
    {
        Load(Fixture.V5Session());
        Console($"CreateItem(1008, Vector3(0,0,0), Quaternion(0,0,0,1), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
        MultiShapeItem scarf = null;
        // The item loads asynchronously; the wait lasts until it exists and is loaded, with a
        // limit of 10.
        Assert.True(RunUntil(() => (scarf = Object.FindObjectOfType<MultiShapeItem>()) != null && scarf.IsLoaded, 10));
        var first = scarf.VisualRepresentation.CurrentVariant;
        Console($"SetNextVariant({scarf.m_id})\n");
        // Each SetNextVariant moves to another variant, and Undo returns to the first one.
        Assert.NotSame(first, scarf.VisualRepresentation.CurrentVariant);
        Console("Undo()\n");
        Assert.Same(first, scarf.VisualRepresentation.CurrentVariant);
        Console("SetNextVariant(2)\n");   // a bottle: one variant, the command still ends
        Assert.False(CommandManager.GetInstance().IsWaitingForSynchronizedCommandEnd);
    }

    // Catalog item 1009's model has a tag_blister child and one mesh named *_bl: a billboard.
    [Fact]
    public void D21_ABlisterTurnsToFaceTheCamera()
    {
        Load(Fixture.V5Session());
        // The rotation (0, 0.7071068, 0, 0.7071068) is a 90° turn about Y.
        Console($"CreateItem(1009, Vector3(0,0,0), Quaternion(0,0.7071068,0,0.7071068), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
        BlisterItem card = null;
        Assert.True(RunUntil(() => (card = Object.FindObjectOfType<BlisterItem>()) != null && card.IsLoaded, 10));
        // One frame lets the card turn towards the camera.
        Host.Frame();
        var camera = CameraController.Main.Transform.forward;
        // The camera direction is projected onto the card's plane, perpendicular to its up axis,
        // and the card's forward must lie within 1° of it.
        camera = (camera - Vector3.Dot(camera, card.Transform.up) * card.Transform.up).normalized;
        Assert.True(Vector3.Angle(card.Transform.forward, camera) < 1f);
    }

    // Guideline 3942 (sources/3942.xml, in the writers' format): globals of every kind, product 2 hidden, and a root
    // product 1002 whose id 3 repeats product 3's.
    [Fact]
    public void D02_ADuplicateIdIsRegisteredUnderANewIdAndTheCountsFollow()
    {
        Load(Fixture.V5Session("GuidelineId=3942"));
        var sceneManager = SceneManager.GetInstance();
        Assert.Equal("1001", ((Item)N(3)).Model.GetExternalId());
        Assert.Equal("1002", ((Item)N(4)).Model.GetExternalId());
        // The repeated id 3 is registered under new id 4, and the lookup returns it.
        Assert.True(sceneManager.TryGetDuplicatedNodeIdNewId(3, out var newId) && newId == 4);
        Assert.Equal(-1, sceneManager.GetRootNode().m_id);
        // Four nodes, loading complete, and at least one hidden node because product 2 is hidden.
        Assert.Equal((4, 1f, true), (sceneManager.SceneNodesCount, sceneManager.LoadingProgress, sceneManager.AnyHiddenNodes()));
    }

    [Fact]
    public void D05_TheSceneGlobalsAreReadIntoTheScene()
    {
        // The same guideline read through a V4 session.
        Load(Fixture.V4Session("GuidelineId=3942"));
        var cameras = (AnimatedCameraController)CameraController.Main;
        Assert.Equal(new Vector3(0, 1.5f, -4), ((SourceCamera)cameras.SourceAuthoringCamera).Translate);
        var front = Assert.Single(cameras.GetAnimWaypoints());
        Assert.Equal(("Front", new Vector3(1, 2, 3)), (front.name, front.position));
        Assert.Equal((false, false), (GraphicsManager.GetInstance().ShowGrid, GraphicsManager.GetInstance().ShowBackground));
        Assert.Contains(new SceneManager.G2dExternalIdInfo("3941", "0"), SceneManager.GetInstance().GetAllGuideline2dDocuments().Keys);
        Assert.Contains(N(3).Reference, N(2).GroupNodeRefs);
        Assert.Same(N(2), Assert.Single(HUDStarItemIconsController.Instance.GetAllStarIcons()).ParentNode);
        var turnover = LORREDOR.Displayer.Turnover.TurnoverController.GetInstance();
        // Turnover zones load asynchronously; the wait lasts for the single zone, then its name,
        // its three shape points and its shown flag are checked.
        Assert.True(RunUntil(() => turnover.GetZones().Count == 1, 5));
        Assert.Equal(("Entrance", 3, true), (turnover.GetZones()[0].name, turnover.GetZones()[0].ShapePoints.Count, turnover.ShowZones.Value));
    }

    // Shelf talker 1004 (V4: accessory in the shelftalker zone) is a visual: dropped on a wall (up = -z) with a vertical tangent, it turns in its plane to stand
    // upright (forward = world up, right = x), where a plain item would keep right = the tangent.
    [Fact]
    public void D16_AVisualDroppedOnAWallTurnsUpright()
    {
        Load(Fixture.V4Session());
        var root = SceneManager.GetInstance().GetRootNode().m_id;
        Console($"CreateItem(1004, Vector3(0,0,0), Quaternion(0,0,0,1), {root}, Default, false, null)\n");
        VisualItem talker = null;
        Assert.True(RunUntil(() => (talker = Object.FindObjectOfType<VisualItem>()) != null && talker.IsLoaded, 10));
        // Dropped on the root at (0,0.5,-0.2) with normal (0,0,-1) and tangent (0,1,0).
        Console($"Select({talker.m_id})\nDropAt({root}, Vector3(0,0.5,-0.2), Vector3(0,0,-1), Vector3(0,1,0), {talker.m_id}, Default)\n");
        // Up follows the drop normal (0,0,-1), while forward turns to world up instead of
        // following the tangent.
        Assert.True((talker.transform.up - Vector3.back).magnitude < 1e-4f);
        Assert.True((talker.transform.forward - Vector3.up).magnitude < 1e-4f);
        Assert.True((talker.transform.right - Vector3.right).magnitude < 1e-4f);
    }
}
