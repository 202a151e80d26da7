using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The immediate-mode GUI parts: the developer console (B16, GUIManager.OnGUI) on the Display scene, and the
// screenshoter's editor button (E07, ScreenshoterManager.OnGUI), driven through Host's GUI pass.
[Collection("api")]
public class ConsoleJobTests : SceneTest
{
    public ConsoleJobTests(ApiFixture fixture) : base(fixture) { }


    // The Display scene of a build labelled `label` (AppVersion.asset's _label: empty = a release player).
    void LoadDisplay(string label)
    {
        // AppVersion.Instance is shared by all tests, so every test that sets a label puts back
        // the empty one in finally.
        AppVersion.Instance.Label = label;
        OpenGuideline(Fixture.V4Session());   // V4: the 2D import asks a V4 theme list
    }

    static void Submit(string text)
    {
        Host.TypeGUI(text);
        Host.PressKeys(KeyCode.Return);
    }

    // B16 + B11: in a labelled (non-release) build, F1 opens the console; a line typed into it runs on Return; Tab
    // completes "hidesel" to the one command of that start; UpArrow twice brings back the command before the last one, run again on Return.
    [Fact]
    public void B16_TheConsoleRunsTypedCommandsWithCompletionAndHistory()
    {
        try
        {
            LoadDisplay("beta");
            Host.PressKeys(KeyCode.F1);
            Submit("Select(2)");
            Assert.Equal(new[] { N(2) }, ManipulationsManager.GetInstance().SelectedNodes);
            Host.TypeGUI("hidesel");
            Host.PressKeys(KeyCode.Tab);
            // Completion gives only the command name, so the parentheses are typed after it.
            Submit("()");
            Assert.False(N(2).IsVisible);
            Submit("UnhideAll()");
            Assert.True(N(2).IsVisible);
            // Twice, because the last command is UnhideAll() and the one before it is
            // HideSelection().
            Host.PressKeys(KeyCode.UpArrow);
            Host.PressKeys(KeyCode.UpArrow);
            Host.PressKeys(KeyCode.Return);
            Assert.Equal("HideSelection()", CommandManager.GetInstance().GetConsoleLines().Peek().msg);
        }
        finally { AppVersion.Instance.Label = ""; }
    }

    // GUIManager.Start: a release player (empty label, not the editor) has no console: F1 and typed lines do nothing.
    [Fact]
    public void B16_AReleasePlayerHasNoConsole()
    {
        LoadDisplay("");
        Host.PressKeys(KeyCode.F1);
        Submit("Select(2)");
        // A disabled MonoBehaviour gets no OnGUI calls, so F1 and the typed line reach nothing.
        Assert.False(GUIManager.GetInstance().enabled);
        Assert.Empty(ManipulationsManager.GetInstance().SelectedNodes);
    }

    // B16: with the console open, F4 (F5) shows the item creation (2D guideline import) field; the id typed there once it
    // is clicked and its button arm the creation as a library pick does; a left click on the shelf creates that item
    // (guideline) under it.
    [Theory]
    [InlineData(KeyCode.F4, "1001", "Create item!", 200)]
    [InlineData(KeyCode.F5, "3941", "Import g2d!", 230)]
    public void B16_CreationFieldsCreateTheTypedId(KeyCode show, string id, string button, int fieldTop)
    {
        try
        {
            LoadDisplay("beta");
            // The highest node id before creation. The new item is expected to take the next one.
            var last = SceneManager.GetInstance().GetAllNodes().Max(n => n.m_id);
            Host.PressKeys(KeyCode.F1);
            Host.PressKeys(show);
            // GUI rects count y from the top and mouse positions from the bottom. With 1080 px,
            // F4's field at 200 is clicked at y = 868 and F5's at 230 at y = 838.
            Host.ClickMouse(0, new Vector3(50, Screen.height - fieldTop - 12, 0));   // into the field (GUI rect: top left origin)
            Host.TypeGUI(id);
            Host.ClickGUI(button);
            // Framed so that node 1's centre is on screen for the placing click.
            CameraController.Main.FocusOnScene(CameraController.ViewOrientation.Front, false);
            var at = Camera.main.WorldToScreenPoint(N(1).GetCenter());
            Host.MoveMouse(new Vector3(at.x, at.y, 0));   // the GUI keeps the focus (no picking) for this frame
            Host.Frame();
            Host.ClickMouse(0, new Vector3(at.x, at.y, 0));
            // Creation runs as a synchronized command, so the test waits for it to end and for the
            // node to exist, up to 20.
            Assert.True(RunUntil(() => !CommandManager.GetInstance().IsWaitingForSynchronizedCommandEnd && N(last + 1) != null, 20));
            Assert.Equal(id, ((Item)N(last + 1)).Model.GetExternalId());
            Assert.Same(N(1), N(last + 1).Parent);
        }
        finally { AppVersion.Instance.Label = ""; }
    }

    // E07 + B08: in the editor, ScreenshoterManager's "Take Screenshot!" button runs the job file set in its inspector
    // field. The output path is the job's folder with '/' turned into '\\' (Windows): on Linux that is a relative name, so
    // exitCode.txt and the PNG's folder land in the working folder under "\tmp\...\" names.
    [Fact]
    public void E07_TheEditorButtonRunsTheJobFile()
    {
        Host.RunAsEditor = true;
        // A unique temp folder per run, so runs cannot see each other's output.
        var dir = Path.Combine(Path.GetTempPath(), "scr-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "job.json"), "{ \"apiUrl\": \"" + Fixture.Api.Url + "/api\", \"apiVersion\": \"v5\", \"instanceName\": \"local\", " +
            "\"userEmail\": \"anna.v5@company.example\", \"exportType\": \"Thumbnails\", \"thumbnailSettings\": { \"items\": [ { \"id\": \"1001\", " +
            "\"imageSize\": \"64,64\", \"shoots\": [ { \"orientation\": \"Front\", \"fileName\": \"front.png\" } ] } ] } }");
        Player.LoadScreenshoterScene();
        var manager = UnityEngine.Object.FindObjectOfType<ScreenshoterManager>();
        // The field is private and set in the inspector, so the test sets it by reflection.
        typeof(ScreenshoterManager).GetField("_editorJobFilePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(manager, Path.Combine(dir, "job.json"));
        Host.ClickGUI("Take Screenshot!");
        // For example, "/tmp/scr-x" becomes "\tmp\scr-x\", which on Linux is one relative name
        // used as a prefix.
        var output = dir.Replace('/', '\\') + "\\";
        try
        {
            // The job writes exitCode.txt when it ends, and the test waits up to 60 for it.
            Assert.True(RunUntil(() => File.Exists(output + "exitCode.txt"), 60));
            Assert.Equal("True", File.ReadAllText(output + "exitCode.txt").Trim());
            Assert.True(File.Exists(output + "/front.png"));   // the job adds "/" + the file name: a folder named "\tmp\...\"
            Assert.False(Host.QuitRequested);   // the editor keeps running
        }
        finally
        {
            manager.ForceQuitCountdown.Update(int.MaxValue, "");   // the job's 300 s timeout would end the test run (not in the editor after Reset)
            File.Delete(output + "exitCode.txt");
            // This folder exists only if the PNG was written, so it is checked before deleting.
            if (Directory.Exists(output)) Directory.Delete(output, true);
            Directory.Delete(dir, true);
        }
    }
}
