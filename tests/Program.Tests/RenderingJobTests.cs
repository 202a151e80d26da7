using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using LORREDOR.Displayer.Layers;
using Xunit;

// Issue 9: graphics utilities and rendering services in the Display scene as the Player builds it (guideline 3939: wall
// unit node 1, serums nodes 2 and 3).
[Collection("api")]
public class RenderingJobTests : SceneTest
{
    public RenderingJobTests(ApiFixture fixture) : base(fixture) { }

    void LoadDisplay()
    {
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session());
        Assert.True(RunUntil(Player.IsSceneReady, 60));
    }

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
        var texture = new Texture2D(2, 2);
        texture.SetPixels(new[] { Color.red, Color.blue, new Color(0, 1, 0, 0.5f), new Color(1, 1, 1, 0) });
        texture.Apply();
        var color = calculator.GetPredominantColor(texture);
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
        LightmapSettings.lightmaps = new[] { sceneLightmap };
        try
        {
            Console($"CreateItem(1004, Vector3(0,0,0), Quaternion(0,0,0,1), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
            Assert.True(RunUntil(() => LightmapSettings.lightmaps.Length == 2, 5));
            Assert.Same(sceneLightmap, LightmapSettings.lightmaps[0]);
            Assert.Equal(("Lightmap-0_comp_dir", "Lightmap-0_comp_light"), (LightmapSettings.lightmaps[1].lightmapDir.name, LightmapSettings.lightmaps[1].lightmapColor.name));
            var cage = Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name.StartsWith("Laid_Cage")).ToList();
            Assert.NotEmpty(cage);
            Assert.All(cage, r => Assert.Equal(1, r.lightmapIndex));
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
        Assert.Equal(42, lines.Count);
        Assert.Contains(lines, l => l.start == new Vector3(-11, -0.001f, 0) && l.end == new Vector3(11, -0.001f, 0) && l.color == Color.black);
        Assert.Contains(lines, l => l.start == new Vector3(3, -0.001f, -10) && l.end == new Vector3(3, -0.001f, 10) && l.color == Color.gray);
        camera.Render();
        Assert.Empty(Lines());
        camera.enabled = true;

        var postProcessing = Object.FindObjectOfType<PostProcessingSwitch>();
        var volume = postProcessing.GetComponent<PostProcessVolume>();
        postProcessing.imageFxActivated = false;
        Host.Frame();
        Assert.Equal((RenderingPath.Forward, false), (Camera.main.renderingPath, volume.enabled));
        postProcessing.imageFxActivated = true;
        Host.Frame();
        Assert.Equal((RenderingPath.DeferredShading, true), (Camera.main.renderingPath, volume.enabled));
    }

    // X27: the contribution culling manager (a scene object, absent from the Player's scene: added with plain values, cull
    // layers 29-31) sets the camera's spherical cull distances 12.5 / 25 / 50 m, and each loaded pickable goes to the layer
    // of its size: a serum (0.12 m high) seen at the camera's 36 deg: 0.06 / tan(18 deg) / 1% = 18.5 m -> layer 30; the
    // wall unit (1.8 m): 277 m, beyond the last -> the default layer.
    [Fact]
    public void X27_PickablesGetTheirContributionCullLayerAndHiddenOnesTheInvisibleLayer()
    {
        Player.LoadDisplayScene();
        var managerObject = new GameObject("ContributionCullingManager");
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<ContributionCullingManager>();
        manager.m_defaultLayer = 1 << 0;
        manager.m_firstCullLayer = 1 << 29;
        managerObject.SetActive(true);
        LoadDisplay();
        Host.Frame();
        var camera = Camera.main;
        Assert.True(camera.layerCullSpherical);
        Assert.Equal(new[] { 12.5f, 25f, 50f }, camera.layerCullDistances.Skip(29));
        Assert.Equal(36f, camera.fieldOfView, 0);
        Assert.Equal(30, SceneManager.GetInstance().GetNode(2).NodeObjects.First().gameObject.layer);
        var unit = SceneManager.GetInstance().GetNode(1).NodeObjects.First().gameObject;
        Assert.Equal(0, unit.layer);

        // LayerVisibility: the hidden wall unit goes to the Invisible layer, out of the visible layers' mask; unhidden, back to its own.
        foreach (var line in new[] { "Select( 1 )", "HideSelection()" }) { CommandManager.GetInstance().SetCommand(line); Host.Frame(); }
        Assert.Equal((LayerDefines.invisible, 0), (unit.layer, LayerDefines.allVisibleMask & (1 << unit.layer)));
        CommandManager.GetInstance().SetCommand("UnhideAll()");
        Assert.Equal(0, unit.layer);
    }
}
