/*
 * Tests drive development helpers and debug views inside the host scene and check what they leave
 * there: objects created, lines queued, materials swapped, log messages, files written and bone
 * weights. The bundle, component and scene-item helpers near the top build the inputs, and each
 * test then runs frames through RunUntil or Host.Frame before asserting. E05 is the only test that
 * uses the temporary folder. It creates the folder first, writes every file it needs there, and
 * deletes the folder at its end. A log handler collects messages during E05 and is detached in a
 * finally block, so the error branches can be checked after the loaders ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Editor tools and development helpers (E02-E07), run in the Unity stand-in's scene as their hosts run them.
public class DevToolJobTests : SessionSceneTest
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own folder
    /// name; nothing creates the folder until E05 calls Directory.CreateDirectory, and Bundle needs
    /// it to exist.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "devtools-" + Guid.NewGuid().ToString("N"));

    public DevToolJobTests(ApiFixture fixture) : base(fixture) { }

    // A bundle as the stand-in reads it: one GameObject with a placeholder box of the given size.
    string Bundle(string name, float size, string folder = null)
    {
        // A null folder means the class's temporary folder. The size goes into the box's X extent
        // only: size 2 writes "size":[2,1,1].
        var path = Path.Combine(folder ?? _dir, name + ".assetbundle");
        File.WriteAllText(path, "{\"assets\":[{\"name\":\"" + name + "\",\"type\":\"GameObject\",\"gameObject\":{\"components\":[" +
                                "{\"type\":\"MeshFilter\",\"mesh\":{\"primitive\":\"Cube\",\"center\":[0,0,0],\"size\":[" + size + ",1,1]}},{\"type\":\"MeshRenderer\"}]}}]}");
        return path;
    }

    /// <summary>
    /// Components are added to an inactive object and configured by set before activation, so Awake
    /// and OnEnable, which Unity defers until the object is active, already see the fields; the
    /// object is named after the component type.
    /// </summary>
    static T Add<T>(Action<T> set) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Matches by prefix, so a name that gets a suffix when instantiated is still found, and skips
    /// destroyed entries. Returns null when nothing matches yet, which RunUntil keeps polling on.
    /// </summary>
    static GameObject Scene(string name) => Host.SceneObjects().FirstOrDefault(g => g != null && g.name.StartsWith(name));

    // E05: each loader loads its file:// URL; a missing file or a policy that is not XML takes the loader's error branch
    // (logged as an error, nothing loaded).
    [Fact]
    public void E05_LegacyLoadersLoadFileUrlsAndLogTheirErrors()
    {
        Directory.CreateDirectory(_dir);
        var missing = new Uri(Path.Combine(_dir, "missing.assetbundle")).AbsoluteUri;
        var logs = new List<(string text, LogType type)>();
        Application.LogCallback log = (c, s, t) => logs.Add((c, t));
        // Every message is kept with its type, so the asserts after the finally can separate
        // errors from plain log lines.
        Application.logMessageReceived += log;
        try
        {
            // LoadAssetBundleUtility: one bundle from a file:// URL, instantiated; a missing one disables the loader.
            Add<LoadAssetBundleUtility>(u => u.m_assetBundleLocalPath = new Uri(Bundle("Crate", 1)).AbsoluteUri);
            // RunUntil runs frames until the condition holds or the limit of 5 is reached, and
            // returns whether it held.
            Assert.True(RunUntil(() => Scene("Crate") != null, 5));
            var failing = Add<LoadAssetBundleUtility>(u => u.m_assetBundleLocalPath = missing);
            // A failed load shows up only as the loader turning itself off, besides the error
            // message checked at the end.
            Assert.True(RunUntil(() => !failing.enabled, 5));

            // LoadAssetBundleFolderUtility: every *.assetbundle of a folder, laid out along X one metre apart.
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "folder")).FullName;
            Bundle("Shelf", 2, folder);
            // Table sits in a subfolder, so it is found only if the folder search goes into
            // subfolders.
            Bundle("Table", 2, Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName);
            Add<LoadAssetBundleFolderUtility>(u => u.m_folderPath = folder);
            Assert.True(RunUntil(() => Scene("Shelf") != null && Scene("Table") != null, 5));
            // Positions are sorted because the order in which the files are found is not fixed.
            // Two boxes 2 wide with a one-metre gap: the first is centred at 0 and spans -1..1,
            // the gap runs to 2, and the second is centred at 2 + 1 = 3.
            var xs = new[] { Scene("Shelf"), Scene("Table") }.Select(g => g.transform.position.x).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { 0f, 3f }, xs);

            // JDownloader: text, texture and bundle (the bundle cached per URL); a missing text never answers.
            var downloader = Add<JDownloader>(d => { });
            File.WriteAllText(Path.Combine(_dir, "a.txt"), "hello");
            var tex = new Texture2D(2, 3);
            // A 2×3 texture is encoded to PNG so that the width and height after the download
            // prove the file was decoded rather than defaulted.
            File.WriteAllBytes(Path.Combine(_dir, "a.png"), tex.EncodeToPNG());
            // handled is set only if the callback for the missing text runs, and the test expects
            // it never to.
            string text = null; Texture2D loaded = null; var bundles = new List<AssetBundle>(); bool handled = false;
            downloader.RequestTxt(new Uri(Path.Combine(_dir, "a.txt")).AbsoluteUri, (t, u) => text = t);
            downloader.RequestTxt(missing, (t, u) => handled = true);
            downloader.RequestTexture(new Uri(Path.Combine(_dir, "a.png")).AbsoluteUri, t => loaded = t);
            var bundleUrl = new Uri(Bundle("Lamp", 1)).AbsoluteUri;
            downloader.RequestBundle(bundleUrl, bundles.Add);
            // The wait includes the error log of the missing text, so that failing request has
            // finished before handled is checked.
            Assert.True(RunUntil(() => text != null && loaded != null && bundles.Count == 1 && logs.Any(l => l.text.StartsWith("txt www error on url=")), 5));
            // The second request is asserted without running any frame, so a cached bundle must
            // reach the callback during the call itself; Assert.Same then shows it is the same
            // instance.
            downloader.RequestBundle(bundleUrl, bundles.Add);
            Assert.Equal("hello", text);
            Assert.Equal((2, 3), (loaded.width, loaded.height));
            Assert.Same(bundles[0], bundles[1]);
            Assert.Equal("Lamp", bundles[0].mainAsset.name);
            Assert.False(handled);

            // LoadCrossDomain: the policy file parsed and logged.
            var xml = Path.Combine(_dir, "crossdomain.xml");
            // One allow-access-from entry whose domain and ports come back in the log line checked
            // after the finally.
            File.WriteAllText(xml, "<cross-domain-policy><allow-access-from domain=\"*.example\" to-ports=\"80\"/></cross-domain-policy>");
            Add<LoadCrossDomain>(l => l.m_xmlFilePath = xml);
            // The test assembly's own file is binary rather than XML, which gives the "Error
            // opening xml file" branch.
            Add<LoadCrossDomain>(l => l.m_xmlFilePath = typeof(DevToolJobTests).Assembly.Location);
        }
        finally { Application.logMessageReceived -= log; }
        // No frame runs after the two LoadCrossDomain components are added, so both read their
        // file and log during activation in Add.
        Assert.Contains(logs, l => l.text.Contains("allow-access-from domain : *.example to-ports : 80"));
        var errors = logs.Where(l => l.type == LogType.Error).Select(l => l.text).ToList();
        Assert.Contains(errors, e => e.Contains("Error while downloading assetbundle at : " + missing));
        Assert.Contains(errors, e => e.StartsWith("txt www error on url="));
        Assert.Contains(errors, e => e.Contains("Error opening xml file"));

        // JTools: a Virtools matrix gives the scale and the placement.
        Assert.Equal(new Vector3(2, 3, 4), JTools.GetMatrixScale("[2,0,0,0][0,3,0,0][0,0,4,0][1,2,3,1]"));
        var placed = new GameObject("placed").transform;
        // The last row [1,2,3,1] gives the position (1,2,3). The third row [1,0,0,0] becomes the
        // forward direction, which is Vector3.right, while the first row [0,0,-1,0] agrees with
        // the rotation that implies.
        Assert.True(JTools.SetMatrixPosition(placed, "[0,0,-1,0][0,1,0,0][1,0,0,0][1,2,3,1]"));
        Assert.Equal(new Vector3(1, 2, 3), placed.position);
        Assert.True((placed.forward - Vector3.right).magnitude < 1e-5f);
        // Rows of three values are refused, and false is returned.
        Assert.False(JTools.SetMatrixPosition(placed, "[1,0,0][0,1,0][0,0,1][0,0,0]"));
        // Removes the bundles, the text and image files and the policy written by this test.
        Directory.Delete(_dir, true);
    }

    // A scene as the scene reader makes it: item nodes under the floor (the root node), each with its catalog entry and its
    // asset hierarchy; a furniture asset carries a "tag_g2dmapping" and "shelf" meshes.
    static Item SceneItem(int id, string type, Transform parent, Vector3 position, params (string name, Vector3 position, Vector3 size)[] parts)
    {
        // Each node is named by its id, which gives the "/5/asset/…" paths seen in the furniture
        // dump.
        var go = new GameObject(id.ToString());
        // Parented without keeping world position, then placed in world space, so position is the
        // world position whatever the parent is.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        var item = go.AddComponent<Item>();
        // Only id and type are set: id 5 with type "furniture" reads
        // {"id":"c5","type":"furniture"}.
        var catalogItem = Newtonsoft.Json.JsonConvert.DeserializeObject<CatalogItem>("{\"id\":\"c" + id + "\",\"type\":\"" + type + "\"}");
        item.Init(id, new LORREDOR.Displayer.Items.Model.ItemModel { LibEntry = new LORREDOR.Displayer.Resources.LibEntry(catalogItem) });
        // All parts hang under one "asset" child, which also becomes the item's AssetTransform.
        var asset = new GameObject("asset").transform;
        asset.SetParent(go.transform, false);
        foreach (var part in parts)
        {
            var p = new GameObject(part.name);
            p.transform.SetParent(asset, false);
            p.transform.localPosition = part.position;
            // One triangle with corners at -size/2 and +size/2, so its bounds have the part's
            // size. The board size (1, 0.02, 0.4) spans (-0.5,-0.01,-0.2) to (0.5,0.01,0.2) around
            // the part.
            var mesh = new Mesh { vertices = new[] { -part.size / 2, part.size / 2, Vector3.zero }, triangles = new[] { 0, 1, 2 } };
            p.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Each part's material is named after the part, so the test can tell when a debug view
            // has swapped it and when it has been put back.
            p.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = part.name + "-mat" };
            p.AddComponent<CustomMeshCollider>();
        }
        item.AssetTransform = asset;
        return item;
    }

    // E04: StandardShaderDebugger switches to the project's shader; ShelfFinder finds the furnitures and their shelves under
    // the scene root and colours them (restored when disabled); FurnitureLogger dumps them.
    [Fact]
    public void E04_DebugViewsShowFurnitureShelves()
    {
        var c = Session(true);
        c.Resolve<IItemTypes>();
        c.InstantiatePrefab(Resources.Load("Prefabs/Managers/SceneManager"), new Zenject.GameObjectCreationParameters());
        // The root node is the floor under which the furniture is searched.
        var root = SceneManager.GetInstance().GetRootNode();
        var board = (name: "shelf", position: Vector3.zero, size: new Vector3(1, 0.02f, 0.4f));
        // The tag part has zero size. The shelves sit at heights 1.5 and 0.5 with the board's
        // size.
        var furniture = SceneItem(5, "furniture", root.transform, Vector3.zero, ("tag_g2dmapping", Vector3.zero, Vector3.zero),
            ("shelf_top", new Vector3(0, 1.5f, 0), board.size), ("shelf_low", new Vector3(0, 0.5f, 0), board.size));
        // Product 7 stands at height 0.6, above shelf_low (0.5) and below shelf_top (1.5), which
        // is why the dump lists id 7 under shelf_low only.
        var product = SceneItem(7, "product", furniture.transform, new Vector3(0.2f, 0.6f, 0), ("bottle", new Vector3(0, 0, 0), new Vector3(0.1f, 0.2f, 0.1f)));
        furniture.AssetTransform.gameObject.AddComponent<StandardShaderDebugger>();
        Host.Frame();
        var low = furniture.AssetTransform.Find("shelf_low").GetComponent<Renderer>();
        Assert.Equal("StandardLORREDOR", low.sharedMaterial.shader.name);

        // Adding the finder is enough for its colours to show: the asserts that follow run without
        // any frame.
        var finder = new GameObject("finder").AddComponent<LORREDOR.Displayer.Scene.FurnitureLocator.ShelfFinder>();
        Assert.NotEqual("shelf_low-mat", low.sharedMaterial.name);
        Assert.NotEqual("bottle-mat", product.AssetTransform.GetChild(0).GetComponent<Renderer>().sharedMaterial.name);
        // Disabling the finder puts the original shared materials back.
        finder.enabled = false;
        Assert.Equal("shelf_low-mat", low.sharedMaterial.name);

        var furnitures = LORREDOR.Displayer.Scene.FurnitureLocator.Furniture.GetFurnitures(root);
        new LORREDOR.Displayer.Scene.FurnitureLocator.FurnitureLogger().Dump(furnitures);
        var dump = File.ReadAllLines(Application.dataPath + "/DebugFurnitureLocator.txt");
        // The dump file can hold earlier dumps, so only the lines from the last header on are
        // checked. Shelves are listed top first, each followed by its line of node ids.
        var last = dump.Skip(Array.LastIndexOf(dump, "-- furnitures structure --")).ToList();
        Assert.Equal("furniture [00] id=5", last[1]);
        Assert.EndsWith("/5/asset/shelf_top", last[3]);
        Assert.Equal("  Nodes ids=", last[4]);
        Assert.EndsWith("/5/asset/shelf_low", last[5]);
        Assert.Equal("  Nodes ids=7,", last[6]);
    }

    /// <summary>
    /// Reads GraphicsManager's private queues by reflection, the overlay queue or the plain one,
    /// and copies them to a list without emptying them.
    /// </summary>
    static List<GraphicsManager.LineInfo> Lines(bool overlay) =>
        ((Queue<GraphicsManager.LineInfo>)typeof(GraphicsManager).GetField(overlay ? "m_linesOverlayToDraw" : "m_linesToDraw",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GraphicsManager.GetInstance())).ToList();

    // E02: DrawUtils queues its lines on the injected GraphicsManager (drawn by OnPostRender).
    [Fact]
    public void E02_DebugDrawingQueuesLines()
    {
        Session(true).InstantiatePrefab(Resources.Load("Prefabs/Managers/GraphicsManager"), new Zenject.GameObjectCreationParameters());
        var camera = new GameObject("cam").AddComponent<Camera>();
        // At distance d a 90° field of view gives a half height of d and, with aspect 2, a half
        // width of 2d. The far corners are (±20, ±10, 10) and the near ones (±2, ±1, 1).
        camera.fieldOfView = 90; camera.aspect = 2; camera.nearClipPlane = 1; camera.farClipPlane = 10;
        LORREDOR.Utils.DrawUtils.DrawFrustum(camera, Color.red, false);
        var frustum = Lines(false);
        // Twelve lines: four from the camera's position to the far corners, and four around each
        // of the near and far rectangles.
        Assert.Equal(12, frustum.Count);
        Assert.Contains(frustum, l => l.start == Vector3.zero && l.end == new Vector3(20, 10, 10));
        Assert.Contains(frustum, l => l.start == new Vector3(-2, 1, 1) && l.end == new Vector3(2, 1, 1));

        var box = new GameObject("box").transform;
        box.rotation = Quaternion.Euler(0, 90, 0);
        // A yaw of 90° maps (x,y,z) to (z,y,-x). The corner (0,5,0) + (3,2,-1) = (3,7,-1) shows
        // that the first vector is used as half extents around the second.
        LORREDOR.Utils.DrawUtils.DrawBox(new Vector3(1, 2, 3), new Vector3(0, 5, 0), box, Color.green, true);
        // With overlay true the lines go to the overlay queue; the 12 edges share 8 distinct
        // corners.
        var corners = Lines(true).SelectMany(l => new[] { l.start, l.end }).Distinct().ToList();
        Assert.Equal(8, corners.Count);
        Assert.Contains(corners, p => (p - new Vector3(3, 7, -1)).magnitude < 1e-5f);
    }

    // E03: FPS measured over a second, Spin turning its object, Picking highlighting what is under the cursor.
    [Fact]
    public void E03_RuntimeTestHelpersRun()
    {
        var spin = new GameObject("spin").AddComponent<Spin>();
        // Delta time is read before the frame, so the expected rotation matches that frame's step:
        // 50, -80 and -20 degrees per second about X, Y and Z.
        var dt = Time.deltaTime;
        Host.Frame();
        Assert.True(Quaternion.Angle(Quaternion.Euler(50 * dt, -80 * dt, -20 * dt), spin.transform.rotation) < 0.01f);

        // The tag lets Camera.main find this camera.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("cursor").AddComponent<LORREDOR.UI.CustomMouseCursor>();
        var wall = new GameObject("wall");
        // A 200×200 quad at z = 5 fills the view of the camera at the origin, so a ray from the
        // cursor through the camera hits it.
        wall.AddComponent<MeshCollider>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-100, -100, 5), new Vector3(-100, 100, 5), new Vector3(100, 100, 5), new Vector3(100, -100, 5) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
        var renderer = wall.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard"));
        new GameObject("picking").AddComponent<Picking>();
        var stats = new GameObject("stats").AddComponent<ApplicationStatistics>();
        Assert.True(RunUntil(() => stats.MeasuredFrameRate > 0, 3));
        // The measured rate must be at least 10 and at most 20% above the host's frame rate: with
        // FrameSeconds = 1/60 the upper bound is 72.
        Assert.InRange(stats.MeasuredFrameRate, 10, 1.2f / Host.FrameSeconds);
        // Both colours are checked once the frame rate has been measured, after all the frames
        // that wait ran.
        Assert.Equal(Color.red, renderer.sharedMaterial.color);
        Assert.Equal(Color.blue, camera.backgroundColor);
    }

    // E06: the skin of a reference mesh is projected onto a plain mesh (nearest point, barycentric blend of the weights).
    [Fact]
    public void E06_SkinIsProjected()
    {
        var bones = Enumerable.Range(0, 3).Select(i => new GameObject("bone" + i).transform).ToArray();
        var reference = new GameObject("reference").AddComponent<SkinnedMeshRenderer>();
        reference.bones = bones;
        // A reference triangle at the origin, right and up, each vertex weighted fully to its own
        // bone 0, 1 and 2, with one identity bind pose per bone.
        reference.sharedMesh = new Mesh
        {
            vertices = new[] { Vector3.zero, Vector3.right, Vector3.up },
            triangles = new[] { 0, 1, 2 },
            boneWeights = Enumerable.Range(0, 3).Select(i => new BoneWeight { boneIndex0 = i, weight0 = 1 }).ToArray(),
            bindposes = new[] { Matrix4x4.identity, Matrix4x4.identity, Matrix4x4.identity }
        };
        var target = new GameObject("target");
        // Target vertex (0,0,0) falls on vertex 0, giving bone 0 with weight 1. (0.5,0,0) lies
        // halfway along the edge to vertex 1, giving 0.5 and 0.5. (0.25,0.25,1) projects to
        // (0.25,0.25,0), giving barycentric weights 0.5, 0.25 and 0.25 for bones 0, 1 and 2.
        target.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0.5f, 0, 0), new Vector3(0.25f, 0.25f, 1) } };
        target.AddComponent<MeshRenderer>();
        // Kept inactive until the controller's fields are set, so its activation code sees them.
        target.SetActive(false);
        var controller = target.AddComponent<ProjectedSkinnedMeshController>();
        controller.m_animation = target.AddComponent<Animation>();
        controller.m_referenceSkinnedMeshRenderer = reference;
        target.SetActive(true);
        Host.Frame();

        var skinned = target.GetComponent<SkinnedMeshRenderer>();
        // The plain MeshFilter is replaced by a SkinnedMeshRenderer on the same object.
        Assert.Null(target.GetComponent<MeshFilter>());
        // The reference renderer's bone array is reused as is rather than copied.
        Assert.Same(bones, skinned.bones);
        var w = skinned.sharedMesh.boneWeights;
        Assert.Equal((0, 1f, 0f), (w[0].boneIndex0, w[0].weight0, w[0].weight1));
        Assert.Equal((0, 0.5f, 1, 0.5f), (w[1].boneIndex0, w[1].weight0, w[1].boneIndex1, w[1].weight1));
        Assert.Equal((0.5f, 0.25f, 2, 0.25f), (w[2].weight0, w[2].weight1, w[2].boneIndex2, w[2].weight2));
        Assert.Equal(3, skinned.sharedMesh.bindposes.Length);
    }
}
