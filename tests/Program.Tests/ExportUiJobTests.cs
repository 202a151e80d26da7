using System;
using System.IO;
using System.Linq;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In the Display scene: the PNG export dialog (X04) and the local PNG snapshot (X16).
[Collection("api")]
public class ExportUiJobTests : SceneTest
{
    public ExportUiJobTests(ApiFixture fixture) : base(fixture) { }

    void LoadDisplay()
    {
        // The V5 session is opened with guideline 3939 given in its start arguments.
        OpenGuideline(Fixture.V5Session("GuidelineId=3939"));
    }

    // X04: the ExportPNG action opens the PNG export dialog; Generate sends guideline 3939's export with the main
    // authoring camera and the user cameras (the dialog's defaults), and once the export is done a download notification is shown.
    [Fact]
    public void X04_PngExportDialogSendsTheExport()
    {
        LoadDisplay();
        int before;
        lock (Fixture.Api.Store.Sync) before = Fixture.Api.Store.Exports.Count;
        Press("ExportPNG");
        Host.Frame();
        var builder = UnityEngine.Object.FindObjectOfType<LORREDOR.UI.PNGExportModelBuilder>();
        builder.generate.onClick.Invoke();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<NotificationManagerDownload>() != null, 30));
        lock (Fixture.Api.Store.Sync)
        {
            var export = Fixture.Api.Store.Exports.Values.OrderBy(e => e.Created).Last();
            Assert.Equal(before + 1, Fixture.Api.Store.Exports.Count);
            Assert.Equal(("3939", "png"), (export.GuidelineId, export.Format));
            // A substring match, so it depends on this key order and on no spaces in the JSON.
            Assert.Contains("\"useClientCameras\":true,\"useMainCamera\":true", export.Request);
        }
    }

    // X16: the SnapShot action grabs the view into a PNG and shows a download notification; its button saves the PNG
    // where the save panel answers.
    [Fact]
    public void X16_SnapshotIsSavedFromItsNotification()
    {
        LoadDisplay();
        Press("SnapShot");
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<NotificationManagerDownload>() != null, 10));
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        var path = Path.Combine(Directory.Exists(desktop) ? desktop : Directory.GetCurrentDirectory(), "display_snapshot_1.png");
        // Deleted first so a file left by an earlier run cannot satisfy the wait.
        File.Delete(path);
        UnityEngine.Object.FindObjectOfType<NotificationManagerDownload>().GetComponentInChildren<Toggle>().isOn = true;
        Assert.True(RunUntil(() => File.Exists(path), 10));
        // The 2 x 2 size is replaced by the PNG's own size when LoadImage succeeds.
        var png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(path)));
        // The snapshot covers the whole screen.
        Assert.Equal((Screen.width, Screen.height), (png.width, png.height));
        File.Delete(path);
    }
}
