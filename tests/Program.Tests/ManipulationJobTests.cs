using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;

// Manipulation and measuring (issue 7, jobs M01–M25): typed commands on the loaded guideline 3939 (a wall shelf, node 1,
// with two products, nodes 2 and 3), picking through the custom colliders, camera views, rulers and notes.
[Collection("api")]
public class ManipulationJobTests : SceneTest
{
    public ManipulationJobTests(ApiFixture fixture) : base(fixture) => ReloadDomain();

    // Each test starts as a new play, as after Unity's domain reload (the project keeps managers, controllers and
    // registries in statics). .NET cannot re-run a type initializer, so: a static its initializer sets gets a new empty
    // object of its class (or keeps an immutable/parameterless-less value); any other static goes back to null/zero.
    static void ReloadDomain()
    {
        const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        foreach (var type in typeof(GuidelineManager).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters) continue;
            var initialized = new HashSet<System.Reflection.FieldInfo>();
            var il = type.TypeInitializer?.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x80) continue;   // stsfld <token>
                try { initialized.Add(type.Module.ResolveField(System.BitConverter.ToInt32(il, i + 1))); } catch (System.Exception) { }
            }
            foreach (var field in type.GetFields(statics))
            {
                if (field.IsLiteral || field.IsInitOnly) continue;
                var value = field.GetValue(null);
                if (!initialized.Contains(field)) field.SetValue(null, field.FieldType.IsValueType ? System.Activator.CreateInstance(field.FieldType) : null);
                else if (value is Object || value is System.Delegate) field.SetValue(null, null);
                else if (value != null && !(value is string) && !field.FieldType.IsValueType && value.GetType().GetConstructor(System.Type.EmptyTypes) != null)
                    field.SetValue(null, System.Activator.CreateInstance(value.GetType()));
            }
        }
    }

    CommandManager Load(string element = "GuidelineId=3939")
    {
        Player.LoadDisplayScene();
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session(element));
        Assert.True(RunUntil(Player.IsSceneReady, 60));
        return CommandManager.GetInstance();
    }

    static Node N(int id) => SceneManager.GetInstance().GetNode(id);

    static void Run(CommandManager commands, params string[] lines)
    {
        foreach (var line in lines)
        {
            commands.SetCommand(line);
            Host.Frame();
        }
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void M02_RotateTurnsTheNodesAboutTheReferenceUpAxisAndUndoRestores()
    {
        var commands = Load();
        var bottle = N(2);
        var start = bottle.transform.position;
        var pivot = N(1).GetCenter();
        commands.SetCommand<RotateCommand>(90f, N(1), new List<Node> { bottle });
        Host.Frame();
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
}
