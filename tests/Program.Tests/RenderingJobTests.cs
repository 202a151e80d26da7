using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using LORREDOR.Displayer.Layers;
using Xunit;

// Graphics utilities and rendering services in the Display scene as the Player builds it (guideline 3939: wall
// unit node 1, serums nodes 2 and 3).
[Collection("api")]
public class RenderingJobTests : SceneTest
{
    public RenderingJobTests(ApiFixture fixture) : base(fixture) { }

    /// <summary>
    /// Callers load the Display scene first; this only sets the V5 session and waits up to 60 s for
    /// the player to report the scene ready.
    /// </summary>
    void LoadDisplay()
    {
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session());
        Assert.True(RunUntil(Player.IsSceneReady, 60));
    }

    /// <summary>
    /// Reads GraphicsManager's private m_linesToDraw queue by reflection. ToList takes a snapshot,
    /// so a later render that empties the queue does not change a list already returned. If the
    /// field is renamed, GetField gives null and the call throws.
    /// </summary>
    static List<GraphicsManager.LineInfo> Lines() =>
        ((Queue<GraphicsManager.LineInfo>)typeof(GraphicsManager).GetField("m_linesToDraw",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GraphicsManager.GetInstance())).ToList();

    // X19 (unused in the program): without compute shaders (no graphics device) the calculator gives the average of the texture's non-transparent
    // pixels, opaque: (red + blue + half-transparent green) / 3; the fully transparent pixel is left out.
    [Fact]
    public void X19_PredominantColourFallsBackToTheAverage()
    {
        var container = Installed<DisplayInstaller>();   // binds ISystemInfo; the calculator itself is bound nowhere
        container.Bind<IPredominantColorCalculator>().To<PredominantColorCalculator>().AsSingle();
        var calculator = container.Resolve<IPredominantColorCalculator>();
        // A 2 x 2 texture holds exactly the four pixels set below, so the average has nothing else
        // to weigh.
        var texture = new Texture2D(2, 2);
        texture.SetPixels(new[] { Color.red, Color.blue, new Color(0, 1, 0, 0.5f), new Color(1, 1, 1, 0) });
        texture.Apply();
        var color = calculator.GetPredominantColor(texture);
        // Per channel: red (1,0,0), blue (0,0,1) and green (0,1,0) sum to 1 each, and 1 / 3 gives
        // 0.333. The half alpha does not scale the green, and the result's alpha is 1.
        Assert.Equal(new Color(1 / 3f, 1 / 3f, 1 / 3f, 1), color);
    }

    // X23: item 1004's bundle (assets/500.json) is baked with one lightmap (LightMapsConfig, index 0). Created in a scene that
    // already has one lightmap, its Awake appends the near/far pair as lightmap 1 and moves the bundle's renderer onto it.
    [Fact]
    public void X23_BundleLightmapsExtendTheSceneLightmaps()
    {
        Player.LoadDisplayScene();
        LoadDisplay();
        var sceneLightmap = new LightmapData();
        // With exactly one scene lightmap, the bundle's pair must land at index 1. The finally
        // block empties the list again so later tests start with no lightmaps.
        LightmapSettings.lightmaps = new[] { sceneLightmap };
        try
        {
            // The item is parented to the scene's root node, whose id is read at run time.
            Console($"CreateItem(1004, Vector3(0,0,0), Quaternion(0,0,0,1), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
            Assert.True(RunUntil(() => LightmapSettings.lightmaps.Length == 2, 5));
            // Reference identity: the scene's own entry is kept in place, not replaced by a new
            // one.
            Assert.Same(sceneLightmap, LightmapSettings.lightmaps[0]);
            Assert.Equal(("Lightmap-0_comp_dir", "Lightmap-0_comp_light"), (LightmapSettings.lightmaps[1].lightmapDir.name, LightmapSettings.lightmaps[1].lightmapColor.name));
            var cage = Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name.StartsWith("Laid_Cage")).ToList();
            Assert.NotEmpty(cage);
            Assert.All(cage, r => Assert.Equal(1, r.lightmapIndex));
            // Once applied, no LightMapsConfig component is left anywhere in the scene.
            Assert.Empty(Object.FindObjectsOfType<LightMapsConfig>());
        }
        finally { LightmapSettings.lightmaps = new LightmapData[0]; }
    }

    // X26: the loaded serum's "Standard" material gets the LORREDOR standard shader, opaque; the shown grid queues 2 x 21
    // lines of 1 m cells (the centre ones one cell longer, black) that the camera's render draws and drops; AO off puts the
    // camera on the forward path with the post-processing volume off, AO on back to deferred with the volume on.
    [Fact]
    public void X26_ShadersGridAndAmbientOcclusion()
    {
        Player.LoadDisplayScene();
        LoadDisplay();
        var material = SceneManager.GetInstance().GetNode(2).NodeObjects.First().Renderer.sharedMaterials.Single();
        Assert.Equal(("StandardLORREDOR", 0f, 1f), (material.shader.name, material.GetFloat("_Mode"), material.GetFloat("_ZWrite")));

        var graphics = GraphicsManager.GetInstance();
        var camera = Camera.main;
        camera.enabled = false;   // no screen render this frame: the queued lines stay
        graphics.ShowGrid = true;
        Host.Frame();
        var lines = Lines();
        // 2 x 21 = 42: one line per grid coordinate from -10 to 10 in each direction.
        Assert.Equal(42, lines.Count);
        // The centre line runs from -11 to 11, one cell past the others' ±10, and sits at y
        // -0.001.
        Assert.Contains(lines, l => l.start == new Vector3(-11, -0.001f, 0) && l.end == new Vector3(11, -0.001f, 0) && l.color == Color.black);
        Assert.Contains(lines, l => l.start == new Vector3(3, -0.001f, -10) && l.end == new Vector3(3, -0.001f, 10) && l.color == Color.gray);
        // An explicit render draws the queued lines and empties the queue, which the next
        // assertion checks.
        camera.Render();
        Assert.Empty(Lines());
        // Re-enabled so the following frames render normally again.
        camera.enabled = true;

        var postProcessing = Object.FindObjectOfType<PostProcessingSwitch>();
        var volume = postProcessing.GetComponent<PostProcessVolume>();
        postProcessing.imageFxActivated = false;
        // The switch takes effect only on a frame, so the camera path and the volume are read
        // after Host.Frame.
        Host.Frame();
        Assert.Equal((RenderingPath.Forward, false), (Camera.main.renderingPath, volume.enabled));
        postProcessing.imageFxActivated = true;
        Host.Frame();
        Assert.Equal((RenderingPath.DeferredShading, true), (Camera.main.renderingPath, volume.enabled));
    }

    // X27: the Display scene's contribution culling manager (one cull layer: the items' own, Pickable) turns the camera's
    // spherical culling on with its 50 m on that layer; the loaded items stay on it and a click still selects the wall unit.
    // LayerVisibility: the hidden wall unit goes to PickableInvisible, out of the visible layers' mask; unhidden, back.
    [Fact]
    public void X27_TheScenesCullingKeepsItemsPickableAndHiddenOnesInvisible()
    {
        OpenGuideline(Fixture.V5Session());
        Host.Frame();
        var camera = Camera.main;
        Assert.True(camera.layerCullSpherical);
        Assert.Equal(50f, camera.layerCullDistances[LayerDefines.pickable]);
        var unit = N(1).NodeObjects.First().gameObject;
        Assert.Equal((LayerDefines.pickable, LayerDefines.pickable), (N(2).NodeObjects.First().gameObject.layer, unit.layer));
        CameraController.Main.FocusOnScene(CameraController.ViewOrientation.Front, false);
        GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Move);
        Host.ClickMouse(0, camera.WorldToScreenPoint(N(1).GetCenter()));
        Assert.Equal(new[] { N(1) }, ManipulationsManager.GetInstance().SelectedNodes);

        foreach (var line in new[] { "Select( 1 )", "HideSelection()" }) { CommandManager.GetInstance().SetCommand(line); Host.Frame(); }
        Assert.Equal((LayerDefines.pickableInvisible, 0), (unit.layer, LayerDefines.allVisibleMask & (1 << unit.layer)));
        CommandManager.GetInstance().SetCommand("UnhideAll()");
        Assert.Equal(LayerDefines.pickable, unit.layer);
    }
}
