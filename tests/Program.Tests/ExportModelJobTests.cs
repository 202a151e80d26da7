using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The V4 exports (X02 PDF, X03 Excel, X05 PPT, X06 blueprint) as the user runs them on the loaded guideline 3939
// (a wall shelf 1003 holding products 2 and 3): the toolbar action, its dialog's Generate (the builders fill the model
// from the scene), the export handler to the API stand-in, then the download notification's button fetching the file
// and saving it where the save panel answers.
[Collection("api")]
public class ExportModelJobTests : SceneTest
{
    public ExportModelJobTests(ApiFixture fixture) : base(fixture) { }

    // Loads 3939 (V4: these exports are V4 only), runs `before`, the action and `dialog`; the job the stand-in stored, its
    // export config (the model's item key 1) and the saved file.
    (LorredorApi.ExportJob job, XElement config, byte[] file) Export(ActionName action, Action dialog = null, Action before = null)
    {
        OpenGuideline(Fixture.V4Session());
        before?.Invoke();
        // Zero polls, so the job is done on the first ping; 1 is put back in the finally.
        Fixture.Api.Store.ExportPollsBeforeDone = 0;
        try
        {
            int count;
            // Counted before the action, so the check after it proves exactly one export was
            // stored.
            lock (Fixture.Api.Store.Sync) count = Fixture.Api.Store.Exports.Count;
            Press(action.ToString());
            Host.Frame();
            dialog?.Invoke();
            NotificationManagerDownload download = null;
            Assert.True(RunUntil(() => (download = UnityEngine.Object.FindObjectOfType<NotificationManagerDownload>()) != null, 30));
            LorredorApi.ExportJob job;
            lock (Fixture.Api.Store.Sync)
            {
                Assert.Equal(count + 1, Fixture.Api.Store.Exports.Count);
                // The newest job by creation time is the one this action made.
                job = Fixture.Api.Store.Exports.Values.OrderBy(e => e.Created).Last();
            }
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Falls back to the current directory when there is no Desktop folder.
            var path = Path.Combine(Directory.Exists(desktop) ? desktop : Directory.GetCurrentDirectory(), job.FileName);
            // Switching the notification's toggle on starts the download.
            download.GetComponentInChildren<Toggle>().isOn = true;
            Assert.True(RunUntil(() => File.Exists(path), 10));
            var file = File.ReadAllBytes(path);
            // Deleted before the comparisons so a failed assertion leaves no file behind.
            File.Delete(path);
            Assert.Equal(job.Bytes, file);
            Assert.Equal("3939", job.GuidelineId);
            // Only the config item with key "1" is returned.
            return (job, XElement.Parse(job.Request).Elements("item").Single(i => (string)i.Attribute("key") == "1"), file);
        }
        finally
        {
            Fixture.Api.Store.ExportPollsBeforeDone = 1;
        }
    }

    static T Dialog<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();
    /// <summary>
    /// globalStates holds HTML-encoded XML: decoded, then parsed.
    /// </summary>
    static XElement GlobalStates(XElement config) => XElement.Parse(WebUtility.HtmlDecode(config.Element("globalStates").Value));
    /// <summary>
    /// The first n bytes as ASCII, for the file's magic.
    /// </summary>
    static string Magic(byte[] file, int n) => System.Text.Encoding.ASCII.GetString(file, 0, n);

    // X02: the PDF dialog's defaults, and the item types found in the scene (the shelf and the bottles) as the visible types.
    [Fact]
    public void X02_PdfExportListsTheScenesItemTypes()
    {
        var (job, config, file) = Export(ActionName.ExportPDF, () => Dialog<PDFExportModelBuilder>().generate.onClick.Invoke());
        // Compares only the first four layout values.
        Assert.Equal(("/data/guideline/exportpdf3dpreview", "%PDF"), (job.Endpoint, Magic(file, 4)));
        Assert.Equal(("Guideline_Export_Config_PDF3D", "en_US"), ((string)config.Attribute("type"), config.Element("localeCode").Value));
        Assert.Equal(new[] { "furniture", "product" }, config.Element("visibleType").Elements().Select(e => e.Value));
        Assert.Equal("LAYOUT_LISTINGTEXT A4 landscape medium", string.Join(" ", config.Element("layout").Elements().Take(4).Select(e => e.Value)));
    }

    // X03: the dataset, market and store chosen in the Excel dialog, and the period from the first start to the second
    // period's end (2026-02-01 to 2026-04-01: the months the store sold in, computed by the stand-in), go in the turnover filter.
    [Fact]
    public void X03_ExcelExportCarriesTheChosenTurnoverPeriod()
    {
        var (job, config, file) = Export(ActionName.ExportXLS, () =>
        {
            var dialog = Dialog<ExcelExportModelBuilder>();
            // Waits for both dataset options before choosing index 1.
            Assert.True(RunUntil(() => dialog.dataFieldDD.options.Count == 2, 10));
            dialog.dataFieldDD.value = 1;   // "Sales 2026", segmented by market and store
            Assert.True(RunUntil(() => dialog.market2FieldDD.interactable && dialog.storeFieldDD.interactable, 10));
            dialog.market2FieldDD.value = 1;   // "France"
            Assert.True(RunUntil(() => dialog.toDayMonthDD.options.Count == 3, 10));   // France's periods shown before the store is chosen (a late answer would replace Lyon's)
            dialog.storeFieldDD.value = 2;     // "Lyon Part-Dieu"
            Assert.True(RunUntil(() => dialog.toDayMonthDD.options.Count == 2, 10));   // the filtered periods arrived
            dialog.toDayMonthDD.value = 1;
            dialog.generate.onClick.Invoke();
        });
        Assert.Equal(("/data/guideline/export", "xlsx", "PK"), (job.Endpoint, job.Format, Magic(file, 2)));
        var filter = config.Element("turnoverDataFilter");
        // Unix seconds; the span is 5,097,600 s, that is 59 days.
        Assert.Equal(("1769904000", "1775001600"), (filter.Element("dateStart").Value, filter.Element("dateEnd").Value));
        Assert.Equal(("France", "Lyon Part-Dieu"), (filter.Element("segmentation").Element("market").Value, filter.Element("segmentation").Element("pos_name").Value));
    }

    // X03: the dialog lists the document's markets (3939: 11 and 12) in the all-markets order; the chosen name exports its own id.
    [Fact]
    public void X03_ExcelExportCarriesTheChosenMarketsId()
    {
        var store = Fixture.Api.Store;
        System.Text.Json.Nodes.JsonObject guideline; System.Text.Json.Nodes.JsonNode markets; System.Collections.Generic.List<System.Text.Json.Nodes.JsonObject> order;
        lock (store.Sync)
        {
            guideline = store.Guidelines.Single(g => LorredorApi.Store.Str(g, "id") == "3939");
            (markets, order) = (guideline["markets"].DeepClone(), store.Markets.ToList());
            guideline["markets"] = new System.Text.Json.Nodes.JsonArray(new System.Text.Json.Nodes.JsonObject { ["id"] = "11", ["url"] = "" }, new System.Text.Json.Nodes.JsonObject { ["id"] = "12", ["url"] = "" });
            store.Markets.Reverse();   // the API lists 12 "United States" first
        }
        try
        {
            var (_, config, _) = Export(ActionName.ExportXLS, () =>
            {
                var dialog = Dialog<ExcelExportModelBuilder>();
                // Three options: an entry at index 0, then the two markets.
                Assert.True(RunUntil(() => dialog.marketFieldDD.options.Count == 3, 10));
                Assert.Equal("United States", dialog.marketFieldDD.options[1].text);
                dialog.marketFieldDD.value = 1;
                dialog.generate.onClick.Invoke();
            });
            // The id of the chosen market, not its position in the list.
            Assert.Equal("12", config.Element("marketId").Value);
        }
        finally { lock (store.Sync) { guideline["markets"] = markets; store.Markets.Clear(); store.Markets.AddRange(order); } }
    }

    // X05: the PPT action exports at once (no dialog) with the scene's global states: the rulers hidden from the toolbar.
    [Fact]
    public void X05_PptExportCarriesTheScenesStates()
    {
        // before runs after the load and before the action, so the rulers are hidden when the
        // states are read.
        var (job, config, file) = Export(ActionName.ExportPPT, before: () => UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, false));
        Assert.Equal(("/data/guideline/export", "pptx", "PK"), (job.Endpoint, job.Format, Magic(file, 2)));
        Assert.Equal("Guideline_Export_Config_PPT3D", (string)config.Attribute("type"));
        var states = GlobalStates(config);
        // Only showRulers was changed; showNotes keeps true.
        Assert.Equal(("false", "true"), (states.Element("showRulers").Value, states.Element("showNotes").Value));
    }

    // X06: the blueprint of the selected bottle, front view, at the camera's average dpi preset.
    [Fact]
    public void X06_BlueprintExportCarriesTheSelection()
    {
        var (job, config, file) = Export(ActionName.BluePrintExport, () => Dialog<LORREDOR.UI.BlueprintExportModelBuilder>().generate.onClick.Invoke(),
            () => CommandManager.GetInstance().SetCommand("Select( 2 )"));
        Assert.Equal(("/data/guideline/exportblueprint", "%PDF"), (job.Endpoint, Magic(file, 4)));
        Assert.Equal(("0,0,0", "20", "pdf"), (config.Element("rotation").Value, config.Element("resolution").Value, config.Element("type").Value));
        Assert.Equal("2", GlobalStates(config).Element("selectedItems").Value);
    }
}
