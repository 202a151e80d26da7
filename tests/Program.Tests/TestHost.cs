using System.Collections.Generic;
using System;
using System.Linq;
using LorredorApi;
using UnityEngine;
using Xunit;
using Zenject;

// One API stand-in for the whole test run, on a free loopback port, seeded with the sample data.
public sealed class ApiFixture : IDisposable
{
    public Server Api { get; } = Server.Start(0, Server.SampleData);

    public ApiFixture()
    {
        Environment.SetEnvironmentVariable("LORREDOR_DOWNLOADS_URL", Api.Url + "/update");
        Environment.SetEnvironmentVariable("LORREDOR_PERSISTENT_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lorredor-tests-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("LORREDOR_ANALYTICS_URL", Api.Url + "/analytics");
    }

    public const string V5Token = "eyJhbGciOiJub25lIiwidHlwIjoiSldUIn0.eyJzdWIiOiJ1LWFubmEiLCJlbWFpbCI6ImFubmEudjVAY29tcGFueS5leGFtcGxlIiwiaW5zdGFuY2UiOiJsb2NhbCIsImp0aSI6InNlZWQtYW5uYSIsImlhdCI6MTczNTY4OTYwMCwiZXhwIjo0MTAyNDQ0ODAwfQ.c3RhbmQtaW4";
    public const string V4Cookie = "session=v4seedsession00000000000000000001;lorredor-login=v4seedlogin000000000000000000001";

    public string V5Session(string element = "GuidelineId=3939") =>
        $"{element}|_|ClientBaseUrl={Api.Url}|_|instanceName=local|_|apiVersion=v5|_|apiUrl={Api.Url}/api|_|token={V5Token}|_|locale=en_US";

    public string V4Session(string element = "GuidelineId=3939") =>
        $"{element}|_|ClientBaseUrl={Api.Url}|_|instanceName=local|_|Cookie={V4Cookie}|_|locale=en_US";

    public void Dispose() => Api.Stop();
}

[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture> { }

// Every test class that builds a scene derives from this: the Unity stand-in's scene is emptied before each test.
[Collection("api")]
public abstract class SceneTest : IDisposable
{
    protected readonly ApiFixture Fixture;

    protected SceneTest(ApiFixture fixture)
    {
        Fixture = fixture;
        NewPlay();
        Host.FrameSeconds = 0.005f;
    }

    // Each test starts as a new play, as after Unity's domain reload (the project keeps managers, controllers and
    // registries in statics). .NET cannot re-run a type initializer, so: a static its initializer sets gets a new empty
    // object of its class (or keeps an immutable/parameterless-less value); any other static goes back to null/zero.
    // A scene context with the given installer, run as the scene starts it (no managers).
    protected static DiContainer Installed<TInstaller>() where TInstaller : MonoInstaller
    {
        var contextObject = new GameObject("SceneContext");
        contextObject.SetActive(false);
        var context = contextObject.AddComponent<SceneContext>();
        contextObject.AddComponent<TInstaller>();
        context.Run();
        contextObject.SetActive(true);
        return context.Container;
    }

    // A new play of the scene: the Unity stand-in's scene emptied, and the project's statics as after a domain reload.
    protected static void NewPlay()
    {
        Host.Reset();
        ReloadDomain();
    }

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
                else if (value is UnityEngine.Object || value is System.Delegate) field.SetValue(null, null);
                else if (value != null && !(value is string) && !field.FieldType.IsValueType && value.GetType().GetConstructor(System.Type.EmptyTypes) != null)
                    field.SetValue(null, System.Activator.CreateInstance(value.GetType()));
            }
        }
    }

    // The Display scene as Player builds it, opened with a session string, run until its guideline is loaded.
    protected static void OpenGuideline(string session)
    {
        Player.LoadDisplayScene();
        GuidelineManager.GetInstance().SetClientSessionInfo(session);
        Assert.True(RunUntil(Player.IsSceneReady, 60));
    }

    // Lines typed into the Player's command console; what it printed.
    protected static string Console(string lines)
    {
        var output = new System.IO.StringWriter();
        Player.RunConsole(new System.IO.StringReader(lines), output);
        return output.ToString();
    }

    // A toolbar button (TopBar) clicked: its Button's onClick.
    protected static void Press(string button) =>
        UnityEngine.Object.FindObjectOfType<LORREDOR.UI.TopBar>().transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    // A library folder clicked open: waited for in that tree of Library.prefab (Catalog, UserGuidelines, StoreComponents), then its toggle.
    protected static void OpenFolder(string name, string tree = "Catalog")
    {
        LORREDOR.UI.TreeViewFolderDrawer folder = null;
        Assert.True(RunUntil(() => (folder = UnityEngine.Object.FindObjectsOfType<LORREDOR.UI.TreeViewFolderDrawer>()
            .FirstOrDefault(f => f.entry?.name == name && f.GetComponentInParent<LORREDOR.UI.TreeViewDrawer>().name == tree)) != null, 10), name);
        folder.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
    }

    // A UI text (shown or not) holding that text.
    protected static bool Shows(string text) => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>(true).Any(t => t.text != null && t.text.Contains(text));

    protected static Node N(int id) => SceneManager.GetInstance().GetNode(id);

    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    // Runs frames until the condition holds (at most the given seconds of real time).
    protected static bool RunUntil(Func<bool> condition, float seconds = 20f) =>
        Host.Run(condition, (int)(seconds / Host.FrameSeconds));

    // A floor plan drawn in the loaded Display scene as a user draws it: created from the toolbar (in modify mode), an outline
    // manipulator added, a 4 m x 2 m room's corners laid by the typed commands and the outline closed.
    protected static (ModeledPointOfSaleItem pos, LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulator outline) DrawFloorPlan()
    {
        var commands = CommandManager.GetInstance();
        Press("CreateFloorPlan");
        ModeledPointOfSaleItem pos = null;
        Assert.True(RunUntil(() => (pos = UnityEngine.Object.FindObjectOfType<ModeledPointOfSaleItem>()) != null && pos.AssetTransform != null, 5));
        var outline = new LORREDOR.Displayer.Modifier.ModeledPointOfSale.ControlOutlineManipulator("outline_0");
        commands.SetCommand<LORREDOR.Displayer.Commands.AddManipulatorCommand>(pos, 0, outline);
        foreach (var p in new[] { "-2, 0, -1", "2, 0, -1", "2, 0, 1", "-2, 0, 1" }.Select(p => $"AddControlOutlineManipulatorController( {outline.Id}, -1, Vector3( {p} ) )")
                     .Append($"CloseControlOutline( {pos.m_id}, {outline.Id}, true )"))
        {
            commands.SetCommand(p);
            Host.Frame();
        }
        return (pos, outline);
    }

    public void Dispose() => Host.Reset();
}
