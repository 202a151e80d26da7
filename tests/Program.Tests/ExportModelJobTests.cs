using System.Linq;
using Xunit;

// Issue 9: the V4 export models (058) as their builders fill them (PDFExportModelBuilder, ExcelExportModelBuilder,
// SceneEditionUIMode.PPTExport, BlueprintExportModelBuilder), sent through the export handler bound for the session
// (062) to the API stand-in, which runs the export job to a file.
public class ExportModelJobTests : SessionSceneTest
{
    public ExportModelJobTests(ApiFixture fixture) : base(fixture) { }

    static ExportModelV4.guidelineIdItem GuidelineItem() => new ExportModelV4.guidelineIdItem { type = "int", key = "0", val = "3939" };

    static IExportModel Model(ExportType type)
    {
        switch (type)
        {
            case ExportType.PDF:
                var pdf = new PDFExportModelV4();
                var pdfItem = new PDFExportModelV4.exportPDFItem { type = "Guideline_Export_Config_PDF3D", key = "1" };
                pdfItem.layout.layout.Val = PDFExportModelBuilder.LAYOUT_LISTINGTEXT;
                pdfItem.layout.orientation.Val = PDFExportModelBuilder.ORIENTATION_LANDSCAPE;
                pdf.items.Add(GuidelineItem());
                pdf.items.Add(pdfItem);
                return pdf;
            case ExportType.EXCEL:
                var excel = new ExcelExportModelV4();
                excel.items.Add(GuidelineItem());
                excel.items.Add(new ExcelExportModelV4.exportExcelItem { type = "Guideline_Export_Config_Excel3D", key = "1" });
                return excel;
            case ExportType.PPT:
                var ppt = new PPTExportModelV4();
                ppt.items.Add(GuidelineItem());
                ppt.items.Add(new PPTExportModelV4.exportPPTItem { type = "Guideline_Export_Config_PPT3D", key = "1" });
                return ppt;
            default:
                var blueprint = new BlueprintExportModelV4();
                blueprint.items.Add(GuidelineItem());
                blueprint.items.Add(new BlueprintExportModelV4.blueprintExportItem { type = "Guideline_Export_Config_Blueprint", key = "1" });
                return blueprint;
        }
    }

    // X02, X03, X05, X06: each model reaches its V4 endpoint with its config type; the job runs to a file of its format.
    [Theory]
    [InlineData(ExportType.PDF, "/data/guideline/exportpdf3dpreview", "pdf", "Guideline_Export_Config_PDF3D")]
    [InlineData(ExportType.EXCEL, "/data/guideline/export", "xlsx", "Guideline_Export_Config_Excel3D")]
    [InlineData(ExportType.PPT, "/data/guideline/export", "pptx", "Guideline_Export_Config_PPT3D")]
    [InlineData(ExportType.BLUEPRINT, "/data/guideline/exportblueprint", "pdf", "Guideline_Export_Config_Blueprint")]
    public void X02_X06_ExportModelIsSentAndRun(ExportType type, string endpoint, string format, string configType)
    {
        var c = Session(false);
        Fixture.Api.Store.ExportPollsBeforeDone = 0;
        try
        {
            var handler = c.Resolve<ExportHandlerFactory>().Create("3939", type);
            var (success, url) = Await<(bool, string)>(cb => handler.CreateExport(Model(type), (ok, u, _) => cb((ok, u))));
            Assert.True(success);
            lock (Fixture.Api.Store.Sync)
            {
                var job = Fixture.Api.Store.Exports.Values.Single(j => url.EndsWith("/" + j.FileName));
                Assert.Equal((endpoint, format, "3939"), (job.Endpoint, job.Format, job.GuidelineId));
                Assert.Contains(configType, job.Request);
            }
        }
        finally
        {
            Fixture.Api.Store.ExportPollsBeforeDone = 1;
        }
    }
}
