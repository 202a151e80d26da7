using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenject;

// The start (B01 compose the scene, B02 editor session, B03 managers from prefabs, B05 standalone start, B07 app version, E01 logging),
// through the scene root that example/Player builds.
[Collection("api")]
public class StartJobTests : SceneTest
{
    public StartJobTests(ApiFixture fixture) : base(fixture) { }

    static void ResolveAll(DiContainer container)
    {
        foreach (var contract in container.AllContractTypes.ToList())
        {
            Assert.NotNull(container.Resolve(contract));
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void B01_DisplayBindingsResolveOnceTheSessionIsInstalled(bool isV5)
    {
        var container = Player.LoadDisplayScene().Container;
        var session = new SessionInfoDisplay(isV5 ? Fixture.V5Session() : Fixture.V4Session());
        var binder = container.Resolve<IDelayedDependencyBinder>();
        binder.InstallSessionInfoInstance(session);
        binder.InstallDelayedBindings(isV5);
        binder.InstallAuthKeyInstance(isV5, container.Resolve<IAuthKeyFactory>().Create(session.StartupAuthKeyContent));
        ResolveAll(container);
        Assert.Equal(isV5, container.Resolve<IAuthenticationKey>() is IToken);
    }

    [Fact]
    public void B01_ScreenshoterBindingsResolve()
    {
        ResolveAll(Player.LoadScreenshoterScene().Container);
    }

    [Fact]
    public void B03_SessionInstantiatesTheManagersFromTheirPrefabs()
    {
        Player.LoadDisplayScene();
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session());
        Assert.True(RunUntil(() => CommandManager.GetInstance() != null));
        var managers = GuidelineManager.GetInstance().transform.Cast<Transform>().Select(t => t.name).ToList();
        foreach (var name in new[] { "CollisionManager", "NoteV2Manager", "GraphicsManager", "ServicesManager", "SceneManager",
                     "AssetManager", "DataLoadingManager", "ManipulationsManager", "CommandManager", "GUIManager", "GuidelineUIManager" })
        {
            Assert.Contains(name, managers);
        }
        Assert.NotNull(Object.FindObjectOfType<InputController>());
        Assert.NotNull(SceneManager.GetInstance());
    }

    // A V5 session whose token ends within the hour: the requests carry the session headers, the keep-alive refreshes
    // the token, the HD setting is set from the config (V5: off) and the activity logger posts the opening.
    [Fact]
    public void B02_AV5SessionSetsTheHeadersKeepsAliveAndLogsTheOpening()
    {
        var store = Fixture.Api.Store;
        string token;
        int from, posts;
        lock (store.Sync)
        {
            var lifetime = store.TokenLifetime;
            store.TokenLifetime = System.TimeSpan.FromMinutes(30);
            token = store.IssueToken(store.FindUser("u-anna"), "local");
            store.TokenLifetime = lifetime;
            (from, posts) = (store.Requests.Count, store.Analytics.Count);
        }
        PlayerPrefs.DeleteKey("useHDImages_local");
        Player.LoadDisplayScene();
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session().Replace(ApiFixture.V5Token, token));
        Assert.True(RunUntil(() => { lock (store.Sync) return store.Analytics.Skip(posts).Any(a => a.Body.Contains("u-anna") && a.Body.Contains("3Deditor_guideline_opened")); }));
        List<LorredorApi.RequestRecord> requests;
        lock (store.Sync) requests = store.Requests.Skip(from).ToList();
        var me = requests.First(r => r.Path == "/api/privates/me").Headers;
        Assert.Equal(("1", "DISPLAY EDITOR 3D", "4.20.0", "local"), (me["unity"], me["x-lorredor-application"], me["x-lorredor-application-version"], me["x-lorredor-instance"]));
        Assert.Contains(requests, r => r.Path == "/api/auth/token/refresh" && r.Status == 200);
        Assert.True(PlayerPrefs.HasKey("useHDImages_local"));
        Assert.Equal(0, PlayerPrefs.GetInt("useHDImages_local"));
    }

    [Fact]
    public void B05_StartWithoutSessionWarnsAndABadSessionIsRefused()
    {
        var logs = new List<string>();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
        Player.LoadDisplayScene();
        Host.Frame();
        Host.Frame();
        Assert.Contains("Missing session argument!", logs);
        Assert.True(Shows("has to be launched via"));

        GuidelineManager.GetInstance().SetClientSessionInfo("GuidelineId=3939|_|nothing else");
        Host.Frame();
        Assert.True(Shows("Incorrect application parameters"));
        Assert.True(CommandManager.GetInstance() == null);   // a destroyed manager of an earlier scene counts as none, as in Unity
    }

    // B05 as the player starts: `Player display -session <s> -proxy <mode> -url <host:port>` in its own process (StandaloneManager
    // reads the process's command line). The session's API host has no DNS entry: the guideline loads only through a proxy,
    // the -url one when manual, the system's (HTTP_PROXY) when system, which then ignores a dead -url.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void B05_TheCommandLineSessionLoadsThroughTheCommandLineProxy(bool system)
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { System.IO.Path.Combine(System.AppContext.BaseDirectory, "Player.dll"), "display", "-session", Fixture.V5Session().Replace(Fixture.Api.Url,
                     "http://proxied-host.invalid"), "-proxy", system ? "system" : "manual", "-url", system ? "127.0.0.1:1" : new System.Uri(Fixture.Api.Url).Authority })
            start.ArgumentList.Add(arg);
        if (system) start.Environment["HTTP_PROXY"] = Fixture.Api.Url;
        using var process = System.Diagnostics.Process.Start(start);
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        process.StandardInput.WriteLine("Select(2)");   // node 2 exists only once guideline 3939 is loaded
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120_000));
        Assert.Equal("[COMMAND] Select( 2 )", output.Trim());
    }

    [Fact]
    public void B07_AppVersionComesFromItsResource()
    {
        var version = Player.LoadDisplayScene().Container.Resolve<IAppVersion>();
        Assert.Equal("4.20.0", version.ToString());
        Assert.True(version.IsReleaseBuild());
        Assert.Same(AppVersion.Instance, version);
    }

    [Fact]
    public void E01_LoggerFiltersByMaskAndPrefixesTheLevel()
    {
        var logs = new List<(string message, LogType type)>();
        Application.logMessageReceived += (message, stack, type) => logs.Add((message, type));
        Logger.LogWarning("shown", Logger.DebugMask.DEFAULT);
        Logger.Log("hidden", Logger.DebugMask.HEADERS);
        Logger.EnableDebug(Logger.DebugMask.HEADERS);
        Logger.Log("now shown", Logger.DebugMask.HEADERS);
        Logger.DisableDebug(Logger.DebugMask.HEADERS);
        Assert.Equal(2, logs.Count);
        Assert.StartsWith("[WAR] ", logs[0].message);
        Assert.Equal(LogType.Warning, logs[0].type);
        Assert.EndsWith("now shown", logs[1].message);
    }
}
