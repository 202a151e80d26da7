using System.Collections.Generic;
using System.Linq;
using CustomUnityMesh;
using UnityEngine;
using Xunit;
using Zenject;

// The geometry and graphics utilities the screenshoter scene binds (ScreenshoterInstaller) or its jobs call.
public class GeometryJobTests : SceneTest
{
    public GeometryJobTests(ApiFixture fixture) : base(fixture) { }

    /// <summary>
    /// A red band over columns x0 to x1 (exclusive), transparent elsewhere; the mesh is built from
    /// this contour.
    /// </summary>
    static Texture2D Image(int width, int height, int x0, int x1)
    {
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                texture.SetPixel(x, y, x >= x0 && x < x1 ? Color.red : new Color(0, 0, 0, 0));
        texture.Apply();
        return texture;
    }

    // X17: as AssetManager.GenerateVariantFromImageVariantInfo does for a hanging image variant: the image's contour
    // (ContourExtractor), extruded (ImageToMeshExtruder) to the variant's size, pivot at the bottom centre, up = Y.
    [Fact]
    public void X17_ImageContourIsExtrudedToAMesh()
    {
        var c = Installed<ScreenshoterInstaller>();
        var texture = Image(64, 64, 16, 48);
        var contour = c.Resolve<ContourExtractorFactory>().Create().GetContour(texture, 0.5f);
        Assert.NotEmpty(contour);
        var size = new Vector3(0.2f, 0.4f, 0.01f);
        var mesh = c.Resolve<IImageToMeshExtruder>().Extrude(contour, new Vector2(64, 64), size, new Vector3(0.5f, 0.5f, 1f), Axis.Up, 0,
            new Vector2(1f / 64, 1f / 64), Vector2.zero);
        Assert.NotEmpty(mesh.triangles);
        var bounds = mesh.bounds;
        // Compared to 2 decimals in X and Y and to 3 in Z.
        Assert.Equal(size.x, bounds.size.x, 2);   // the contour fills the variant's size
        Assert.Equal(size.y, bounds.size.y, 2);
        Assert.Equal(size.z, bounds.size.z, 3);
    }

    // X18: ThumbnailsScreenshoterJob thins a hanger's side view: the mesh is squeezed along Z to the thickness, X and Y kept.
    [Fact]
    public void X18_MeshDepthIsShrunk()
    {
        // 0.4 wide, 0.5 high and 0.2 deep: only the depth is above the 0.06 target.
        var box = new Mesh
        {
            vertices = new[] { new Vector3(-0.2f, 0, -0.1f), new Vector3(0.2f, 0, -0.1f), new Vector3(0.2f, 0.5f, 0.1f), new Vector3(-0.2f, 0.5f, 0.1f),
                               new Vector3(0, 0.25f, 0.1f), new Vector3(0, 0.25f, -0.1f) },
            triangles = new[] { 0, 1, 2, 0, 2, 3, 0, 4, 5 }
        };
        var shrunk = MeshDepthShrinker.Shrink(box, 0.06f);
        Assert.NotSame(box, shrunk);
        Assert.Equal(0.06f, shrunk.bounds.size.z, 3);
        Assert.Equal(box.bounds.size.x, shrunk.bounds.size.x, 4);
        Assert.Equal(box.bounds.size.y, shrunk.bounds.size.y, 4);
        // A mesh already 0.06 deep comes back as the same instance.
        Assert.Same(shrunk, MeshDepthShrinker.Shrink(shrunk, 0.06f));   // already thin enough: unchanged
    }

    // X21: the colour strings items and themes carry (GraphicUtils.ParseColorStringToColor), and IGraphicUtils bound in
    // the screenshoter scene converting a texture's format and size.
    [Fact]
    public void X21_ColoursAreParsedAndTexturesConverted()
    {
        // Compared as bytes, so float rounding doesn't matter.
        Assert.Equal(new Color32(0xF2, 0xE6, 0xD0, 0xFF), GraphicUtils.ConvertTo32Bits(GraphicUtils.ParseColorStringToColor("#F2E6D0").Value));
        Assert.Null(GraphicUtils.ParseColorStringToColor("not a colour"));
        // 0.5 and 0.25 survive the 3-decimal text exactly.
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), PropertyControl.ParseColor(new Color(1f, 0.5f, 0.25f, 1f).ToString()));   // the inspector's "RGBA(…)" text
        // An all-red 8 x 4 RGBA32 texture converted to RGB24.
        var converted = Installed<ScreenshoterInstaller>().Resolve<IGraphicUtils>().BlitToTexture2D(Image(8, 4, 0, 8), TextureFormat.RGB24);
        Assert.Equal((8, 4, TextureFormat.RGB24), (converted.width, converted.height, converted.format));
    }

    // X22: a SmartScale part (in an item's bundle) scaled 2x on X keeps its borders' width: border vertices are pulled back
    // by the inverse scale, inner vertices stretch. A SmartUvMapping part re-tiles its UVs when its item is scaled.
    [Fact]
    public void X22_SmartScaleKeepsBordersAndSmartUvMappingRetiles()
    {
        var go = new GameObject("frame");
        // Kept inactive so SmartScale doesn't wake before its borders are set; Unity calls Awake
        // only on activation.
        go.SetActive(false);
        go.transform.localScale = new Vector3(2, 1, 1);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(-0.45f, 0, 0), new Vector3(0, 0, 0), new Vector3(0.45f, 1, 0), new Vector3(0.5f, 1, 0) },
            triangles = new[] { 0, 1, 2, 2, 3, 4 }
        };
        var smart = go.AddComponent<SmartScale>();
        smart.m_borderMin = smart.m_borderMax = new Vector3(0.1f, 0, 0);
        go.SetActive(true);
        // The wait's result isn't asserted; the vertex check below fails if the mesh was never
        // replaced.
        RunUntil(() => go.GetComponent<MeshFilter>().sharedMesh.name == "_smartScaleMesh", 1);
        var xs = go.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.x).ToArray();
        // Worked numbers: -0.45 lies 0.05 inside the -0.5 edge, within the 0.1 border; halved by
        // the inverse X scale to 0.025, it becomes -0.475. The ends and the centre stay put.
        Assert.Equal(new[] { -0.5f, -0.475f, 0f, 0.475f, 0.5f }, xs.Select(x => (float)System.Math.Round(x, 4)));

        // SmartUvMapping on a part of the loaded wall unit (node 1), uv size 0.5: the typed Scale(2,1,1) gives s = (4,2,2), and
        // each vertex is box-mapped by its normal: right -> (s.z z, s.y y), up -> (s.x x, s.z z), back -> (s.x x, s.y y).
        OpenGuideline(Fixture.V5Session());
        var part = new GameObject("tiles");
        part.transform.SetParent(SceneManager.GetInstance().GetNode(1).AssetTransform, false);
        part.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0.5f, 0.25f, 0.1f), new Vector3(0.3f, 1, 0.2f), new Vector3(0.25f, 0.5f, 0) },
            normals = new[] { Vector3.right, Vector3.up, Vector3.back }, triangles = new[] { 0, 1, 2 } };
        part.AddComponent<SmartUvMapping>().m_uvSize = 0.5f * Vector3.one;
        // One frame lets the new component start before the scale is typed.
        Host.Frame();
        foreach (var line in new[] { "Select( 1 )", "Scale( Vector3(2, 1, 1) )" }) { CommandManager.GetInstance().SetCommand(line); Host.Frame(); }
        // Worked numbers: (2*0.1, 2*0.25) = (0.2, 0.5); (4*0.3, 2*0.2) = (1.2, 0.4); (4*0.25,
        // 2*0.5) = (1, 1).
        Assert.Equal(new[] { new Vector2(0.2f, 0.5f), new Vector2(1.2f, 0.4f), new Vector2(1, 1) },
            part.GetComponent<MeshFilter>().sharedMesh.uv.Select(uv => new Vector2((float)System.Math.Round(uv.x, 4), (float)System.Math.Round(uv.y, 4))));
    }

    // X25: a camera view added with the typed command is written in the saved source's <cameras> (CamerasWriter) and read
    // back into the camera's waypoints by the next load (CamerasReader).
    [Fact]
    public void X25_CameraViewsAreSavedInTheSourceAndReadBack()
    {
        // Read under the store's lock.
        string Source() { lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.Sources["3939"]; }
        void Load()
        {
            OpenGuideline(Fixture.V5Session());
        }
        var original = Source();
        try
        {
            Load();
            CommandManager.GetInstance().SetCommand("AddCameraWayPoint( 0, front, Vector3(0,1,-3), Vector3(10,20,0), 50, 0.2 )");
            SceneManager.GetInstance().Save();
            // The wait ends once the saved source differs from the original.
            Assert.True(RunUntil(() => Source() != original));
            // The authoring camera stays first; the new view follows with the typed values.
            Assert.Matches("<cameras><list><Camera uid=\"Camera_Authoring_View\"[^>]*/><Camera uid=\"0\" name=\"front\" fov=\"50\" nearClipPlane=\"0.2\" translate=\"0,1,-3\" rotate=\"[^\"]+\" /></list></cameras>", Source());
            // A fresh play session, so the next load reads the view from the saved source alone.
            NewPlay();
            Load();
            var view = Assert.Single(((Guideline3d.GuidelineCameraController)CameraController.Main).GetAnimWaypoints());
            Assert.Equal(("front", 50f, 0.2f, new Vector3(0, 1, -3)), (view.name, view.fov, view.nearClipPlane, view.position));
            // The rotation round-trips through text, so it is compared by angle within 0.01
            // degree.
            Assert.True(Quaternion.Angle(Quaternion.Euler(10, 20, 0), view.rotation) < 0.01f);
        }
        finally
        {
            // Restores the source so later tests load the original 3939.
            lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Sources["3939"] = original;
        }
    }
}
