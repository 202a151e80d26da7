using System.IO;
using Xunit;

// X15 (HD screenshot, RoveScreenshoter ← jobs with useHDRaycaster). Rove's native renderer (RoveD3D11, called through
// RoveAPI's DllImports) can't be had and the host has no graphics device, so RoveAPI's own setup check fails: the job must
// end on that error (exitCode "False", no image) instead of hanging until the force-quit countdown.
[Collection("api")]
public class RoveJobTests
{
    readonly ApiFixture _fixture;

    public RoveJobTests(ApiFixture fixture) => _fixture = fixture;

    [Fact]
    public void X15_HdScreenshotReportsTheRendererFailure()
    {
        var (dir, exitCode) = new ScreenshoterJobTests(_fixture).Run(false, "\"exportType\": \"Screenshot\", \"useHDRaycaster\": true, " +
            "\"screenshotSettings\": { \"guidelineId\": \"3939\", \"imageSize\": \"320,240\", \"imagePpi\": \"72\", " +
            "\"cameras\": [ { \"translate\": \"0,1.5,-4\", \"rotate\": \"10,0,0\", \"hfov\": 60, \"fileName\": \"front.png\" } ] }");
        Assert.Equal("False", exitCode);
        Assert.False(File.Exists(Path.Combine(dir, "front.png")));
    }
}
