using System.IO;
using UnityEngine;
using Xunit;

// X15 (HD screenshot, RoveScreenshoter ← jobs with useHDRaycaster). Rove's native renderer (RoveD3D11, called through
// RoveAPI's DllImports) is stubs/Rove/native's idle stand-in: the code's own HD steps run (rove setup, render loops, its
// capture of the render texture, background removal) and write a blank PNG, the screen size halved (RoveAPI's default
// downsize_factor 1); the job ends with "True".
[Collection("api")]
public class RoveJobTests
{
    readonly ApiFixture _fixture;

    public RoveJobTests(ApiFixture fixture) => _fixture = fixture;

    [Fact]
    public void X15_HdScreenshotIsShot()
    {
        var (dir, exitCode) = new ScreenshoterJobTests(_fixture).Run(false, "\"exportType\": \"Screenshot\", \"useHDRaycaster\": true, " +
            "\"screenshotSettings\": { \"guidelineId\": \"3939\", \"imageSize\": \"320,240\", \"imagePpi\": \"72\", " +
            "\"cameras\": [ { \"translate\": \"0,1.5,-4\", \"rotate\": \"10,0,0\", \"hfov\": 60, \"fileName\": \"front.png\" } ] }");
        Assert.Equal("True", exitCode);
        var png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(dir, "front.png"))));
        Assert.Equal((160, 120), (png.width, png.height));
    }
}
