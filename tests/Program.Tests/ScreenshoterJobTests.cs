using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

// The screenshoter batch (B08) and its jobs, run as the program runs them: `Player screenshoter -job <json>
// -outputPath <dir>/` in its own process, against the API stand-in; the outputs and exitCode.txt are checked.
[Collection("api")]
public class ScreenshoterJobTests
{
    readonly ApiFixture _fixture;

    public ScreenshoterJobTests(ApiFixture fixture) => _fixture = fixture;

    // Writes the job (JobModel JSON: the session part for V5 (apiVersion set) or V4 (none), then the job's own part), runs the Player and
    // answers the output folder and exitCode.txt's text.
    internal (string dir, string exitCode) Run(bool v5, string job)
    {
        var dir = Path.Combine(Path.GetTempPath(), "scr-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var session = v5
            ? $"\"apiUrl\": \"{_fixture.Api.Url}/api\", \"apiVersion\": \"v5\", \"instanceName\": \"local\", \"userEmail\": \"anna.v5@company.example\""
            : $"\"clientBaseURL\": \"{_fixture.Api.Url}\", \"userEmail\": \"bruno.v4@company.example\"";
        File.WriteAllText(Path.Combine(dir, "job.json"), "{ " + session + ", " + job + " }");
        Screenshoter("-job", Path.Combine(dir, "job.json"), "-outputPath", dir + "/");
        var exitFile = Path.Combine(dir, "exitCode.txt");
        return (dir, File.Exists(exitFile) ? File.ReadAllText(exitFile).Trim() : null);
    }

    // Runs `Player screenshoter <args>` against the stand-in API; answers whether it ended within 2 minutes (else it is killed).
    bool Screenshoter(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "screenshoter" }.Concat(args))
            start.ArgumentList.Add(arg);
        start.Environment["LORREDOR_DOWNLOADS_URL"] = _fixture.Api.Url + "/update";
        start.Environment["LORREDOR_ANALYTICS_URL"] = _fixture.Api.Url + "/analytics";
        using var process = Process.Start(start);
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        bool ended = process.WaitForExit(120_000);
        if (!ended) process.Kill(true);
        return ended;
    }

    static Texture2D Png(string path)
    {
        var texture = new Texture2D(2, 2);
        Assert.True(texture.LoadImage(File.ReadAllBytes(path)));
        return texture;
    }

    // B08 + X08: a thumbnails job logs in (V5), skips an item that cannot be loaded (9999), loads item 1001, shoots a front
    // ortho PNG sized from the item's dimensions at the job's ppi, with a transparent background, logs out and writes "True".
    [Fact]
    public void X08_B08_ItemThumbnailIsShotAfterAnUnloadableItem()
    {
        var (dir, exitCode) = Run(true, "\"exportType\": \"Thumbnails\", \"thumbnailSettings\": { \"items\": [ { \"id\": \"9999\", \"imageSize\": \"64,64\", " +
                                        "\"shoots\": [ { \"orientation\": \"Front\", \"fileName\": \"9999.png\" } ] }, { \"id\": \"1001\", " +
                                        "\"imageSize\": \"256,256\", \"imagePpi\": \"72\", \"shoots\": [ { \"orientation\": \"Front\", \"fileName\": \"1001_front.png\" } ] } ] }");
        Assert.Equal("True", exitCode);
        Assert.False(File.Exists(Path.Combine(dir, "9999.png")));
        var png = Png(Path.Combine(dir, "1001_front.png"));
        Assert.True(png.width > 0 && png.height > png.width);   // the serum box is taller than wide
        Assert.Equal(0f, png.GetPixel(0, 0).a);
    }

    // X09: a composite item's thumbnail (CompositeThumbnailsScreenshoterJob) is shot at the job's size on white, no alpha.
    [Fact]
    public void X09_CompositeThumbnailIsShot()
    {
        var (dir, exitCode) = Run(true, "\"exportType\": \"Thumbnails\", \"thumbnailSettings\": { \"items\": [ { \"id\": \"1005\", " +
                                        "\"imageSize\": \"256,200\", \"shoots\": [ { \"orientation\": \"Front\", \"fileName\": \"1005.png\" } ] } ] }");
        Assert.Equal("True", exitCode);
        var png = Png(Path.Combine(dir, "1005.png"));
        Assert.Equal((256, 200), (png.width, png.height));
        Assert.Equal(Color.white, png.GetPixel(0, 0));
    }

    // B08 + X10: a screenshot job (V4 login) loads guideline 3943 (a modular shelf: its measures need the scene's measure
    // label controller) and writes one PNG per camera at the job's image size.
    [Fact]
    public void X10_GuidelineScreenshotIsShot()
    {
        var (dir, exitCode) = Run(false, "\"exportType\": \"Screenshot\", \"screenshotSettings\": { \"guidelineId\": \"3943\", \"imageSize\": \"320,240\", " +
                                         "\"imagePpi\": \"72\", \"cameras\": [ { \"translate\": \"0,1.5,-4\", \"rotate\": \"10,0,0\", \"hfov\": 60, \"fileName\": \"front.png\" } ] }");
        Assert.Equal("True", exitCode);
        var png = Png(Path.Combine(dir, "front.png"));
        Assert.Equal((320, 240), (png.width, png.height));
    }

    // X11: a guideline document job shoots the guideline preview from its authoring camera at the job's size, then one
    // image per fixture (here the wall unit, node 1), under the code's own Windows-style names.
    [Fact]
    public void X11_GuidelineDocumentImagesAreShot()
    {
        var (dir, exitCode) = Run(true, "\"exportType\": \"GuidelineDocument\", \"guidelineDocumentSettings\": { \"guidelineId\": \"3939\", \"shoots\": [ " +
                                        "{ \"type\": \"FixturesPreview\", \"imageSize\": \"200,300\", \"imagePpi\": \"72\", \"orientation\": \"Front\" }, " +
                                        "{ \"type\": \"GuidelinePreview\", \"imageSize\": \"320,240\", \"imagePpi\": \"72\", \"orientation\": \"Front\" } ] }");
        Assert.Equal("True", exitCode);
        var preview = Png(Path.Combine(dir, "screenshots\\guidelinePreview.png"));
        Assert.Equal((320, 240), (preview.width, preview.height));
        Assert.True(File.Exists(Path.Combine(dir, "screenshots\\fixture_1.png")));
    }

    // X07: a blueprint job for the wall unit (node 1) of guideline 3939 at the Low render config's 10 dpi renders the
    // blueprint pass, then the textured shot, both sized from the scene's ortho size.
    [Fact]
    public void X07_BlueprintIsRendered()
    {
        var (dir, exitCode) = Run(true, "\"exportType\": \"Blueprint\", \"blueprintSettings\": { \"guidelineId\": \"3939\", \"rotation\": \"0,0,0\", " +
                                        "\"resolution\": \"10\", \"exportedItems\": \"productAndTesters\", \"selectedItems\": [\"1\"], \"useShadeIndexedCaption\": true, " +
                                        "\"fileNameMask\": \"bp_$blueprintTarget$.png\" }");
        Assert.Equal("True", exitCode);
        var blueprint = Png(Path.Combine(dir, "bp_blueprint.png"));
        var textured = Png(Path.Combine(dir, "bp_textured.png"));
        Assert.Equal((472, 708), (blueprint.width, blueprint.height));
        Assert.Equal((472, 708), (textured.width, textured.height));
    }

    // X01: a COLLADA job exports guideline 3939's hierarchy to a .dae that reads back as COLLADA XML with its geometry.
    [Fact]
    public void X01_GuidelineIsExportedToCollada()
    {
        var (dir, exitCode) = Run(true, "\"exportType\": \"Collada\", \"colladaSettings\": { \"guidelineId\": \"3939\", \"selectedItems\": [], \"fileName\": \"scene.dae\" }");
        Assert.Equal("True", exitCode);
        var dae = XDocument.Load(Path.Combine(dir, "scene.dae"));
        Assert.Equal("COLLADA", dae.Root.Name.LocalName);
        Assert.Contains(dae.Descendants(), e => e.Name.LocalName == "geometry");
        Assert.Contains(dae.Descendants(), e => e.Name.LocalName == "visual_scene");
    }

    // ScreenshoterManager.OnScreenshotDone: a thumbnails job whose only item cannot be loaded fails.
    [Fact]
    public void B08_AThumbnailsJobOfOnlyAnUnloadableItemFails()
    {
        var (_, exitCode) = Run(true, "\"exportType\": \"Thumbnails\", \"thumbnailSettings\": { \"items\": [ { \"id\": \"9999\", \"imageSize\": \"64,64\", " +
                                      "\"shoots\": [ { \"orientation\": \"Perspective\", \"fileName\": \"p9999.png\" } ] } ] }");
        Assert.Equal("False", exitCode);
    }

    // B08: a run without -outputPath logs the usage and ends, though it has no exitCode.txt to write.
    [Fact]
    public void B08_ARunWithoutAnOutputPathEnds()
    {
        Assert.True(Screenshoter("-job", Path.GetTempFileName()));
    }
}
