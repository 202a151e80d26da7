using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenject;

// The requesters and senders, resolved from the Display scene's container after the session's delayed
// bindings are installed as Display3DManager / GuidelineManager.SetClientSessionInfo install them.
public abstract class SessionSceneTest : SceneTest
{
    protected SessionSceneTest(ApiFixture fixture) : base(fixture) { }

    // Builds a SceneContext with DisplayInstaller and installs the session's delayed bindings, auth key, API.Url and
    // common headers (the part of GuidelineManager.SetClientSessionInfo before the config request).
    protected DiContainer Session(bool v5, string element = "GuidelineId=3939")
    {
        // Each call builds its own container, so tests never share session state.
        var container = Installed<DisplayInstaller>();
        var info = new SessionInfoDisplay(v5 ? Fixture.V5Session(element) : Fixture.V4Session(element));
        var binder = container.Resolve<IDelayedDependencyBinder>();
        binder.InstallSessionInfoInstance(info);
        binder.InstallDelayedBindings(info.IsV5);
        // The auth key is installed before the headers below read it back through
        // IAuthenticationKey.
        binder.InstallAuthKeyInstance(info.IsV5, container.Resolve<IAuthKeyFactory>().Create(info.StartupAuthKeyContent));
        container.Resolve<API>().Url = info.ApiUrl;
        var network = container.Resolve<INetwork>();
        if (info.IsV5)
        {
            // V5 identifies the instance by header and sends the key as a bearer token.
            network.SetCommonHeaders("X-LORREDOR-INSTANCE", info.InstanceName);
            network.SetCommonHeaders("Authorization", "Bearer " + container.Resolve<IAuthenticationKey>().Content);
        }
        else
        {
            // V4 posts form-encoded bodies and carries the key as cookies split on ';', scoped to
            // the client base URL.
            network.SetCommonHeaders("Content-Type", "application/x-www-form-urlencoded");
            network.UpdateCookies(container.Resolve<IAuthenticationKey>().Content, ';', info.ClientBaseUrl);
        }
        return container;
    }

    // Calls a requester and runs frames until its callback gives a result.
    protected T Await<T>(Action<Action<T>> call, float seconds = 20f)
    {
        // A callback that delivers null or default still counts as done; only a callback that
        // never arrives fails, with "no callback".
        T result = default;
        bool done = false;
        call(r => { result = r; done = true; });
        Assert.True(RunUntil(() => done, seconds), "no callback");
        return result;
    }
}

public class RequesterJobTests : SessionSceneTest
{
    public RequesterJobTests(ApiFixture fixture) : base(fixture) { }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S15_GuidelineIsRequested(bool v5)
    {
        var c = Session(v5);
        var guideline = Await<IGuideline>(cb => c.Resolve<IGuidelineRequester>().Request("3939", cb));
        Assert.Equal("Spring window", guideline.Name);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S14_CampaignIsRequested(bool v5)
    {
        var c = Session(v5);
        Assert.Equal("Spring 2025", Await<ICampaign>(cb => c.Resolve<ICampaignRequester>().Request("301", cb)).Name);
    }

    [Fact]
    public void S15_V4SourceDateIsTheLastSave()
    {
        var c = Session(false);
        Assert.True(Await<bool>(cb => c.Resolve<ISceneSourceSaver>().Save("3939", SourceOf("3939"), cb, SourceSaverRequestType.GUIDELINE)));
        var date = Await<DateTime?>(cb => c.Resolve<IGuidelineSourceDateRequester>().Request("3939", cb));
        // The V4 date comes from the save just made, so it must fall within the last five minutes
        // of UTC now.
        Assert.True(date > DateTime.UtcNow.AddMinutes(-5));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S16_GuidelineListOfAPersonalFolder(bool v5)
    {
        var c = Session(v5);
        var filter = c.Resolve<ElementFilterFactory<IGuidelineFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
        {
            { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { "401" } },
            { ElementFilter.FilterCategory.GUIDELINE_TYPES, new List<string> { c.Resolve<GuidelineTypes.IGuidelineTypes>().Guideline3D } },
        });
        var list = Await<List<IGuideline>>(cb => c.Resolve<IElementListRequester<IGuideline, IGuidelineFilter>>().Request(filter, (l, _) => cb(l)));
        Assert.Equal(new[] { "3939", "3942" }, list.Select(g => g.Id));
    }

    string SourceOf(string id)
    {
        // The API's store is shared with the server side, so it is read under Store.Sync. An
        // unknown id gives "".
        lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.Sources.GetValueOrDefault(id) ?? "";
    }

    // S17 + S18: a saved source is returned by the next load (V5: through the guideline's source file; V4: by id).
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S18_SavedSourceIsLoadedBack(bool v5)
    {
        var c = Session(v5);
        var original = SourceOf("3939");
        // A marker that differs per variant proves the loaded text is this save and not an earlier
        // one.
        var xml = original.Replace("</Document>", "<!-- saved " + v5 + " --></Document>");
        Assert.True(Await<bool>(cb => c.Resolve<ISceneSourceSaver>().Save("3939", xml, cb, SourceSaverRequestType.GUIDELINE, "{}")));
        var sources = c.Resolve<IGuidelineSourceRequester>();
        string loaded = v5
            ? Await<string>(cb => sources.Request(Await<IGuideline>(g => c.Resolve<IGuidelineRequester>().Request("3939", g)), cb))
            : Await<string>(cb => sources.Request("3939", cb));
        Assert.Equal(xml, loaded);
        // V5 must also serve the same source when asked by id.
        if (v5) Assert.Equal(xml, Await<string>(cb => sources.Request("3939", cb)));
        // Saves the original back so other tests see the unchanged source.
        Assert.True(Await<bool>(cb => c.Resolve<ISceneSourceSaver>().Save("3939", original, cb, SourceSaverRequestType.GUIDELINE, "{}")));
    }

    // S18 for a composite item (ItemId session): the saved composite source is what the composite source requester reads.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S18_SavedCompositeSourceIsLoadedBack(bool v5)
    {
        var c = Session(v5, "ItemId=1005");
        string original;
        lock (Fixture.Api.Store.Sync) original = Fixture.Api.Store.CompositeSources["1005"];
        var xml = original.Replace("</Document>", "<!-- composite " + v5 + " --></Document>");
        var saver = c.Resolve<ISceneSourceSaver>();
        Assert.True(Await<bool>(cb => saver.Save("1005", xml, cb, SourceSaverRequestType.COMPOSITE)));
        // In V5 the composite source is read from its file URL under /files/sources/items.
        Assert.Equal(xml, Await<string>(cb => c.Resolve<ICompositeSourceRequester>().Request("1005", Fixture.Api.Url + "/files/sources/items/1005.xml", cb)));
        Assert.True(Await<bool>(cb => saver.Save("1005", original, cb, SourceSaverRequestType.COMPOSITE)));
    }

    // Faults: a V5 guideline without a source file is an empty scene (""), an unknown one an error (null); saving an
    // unknown guideline fails.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S17_S18_MissingSourcesAndFailedSaves(bool v5)
    {
        var c = Session(v5);
        var sources = c.Resolve<IGuidelineSourceRequester>();
        // Guideline 3940 exists but has no source file, which reads as an empty scene.
        if (v5) Assert.Equal("", Await<string>(cb => sources.Request(Await<IGuideline>(g => c.Resolve<IGuidelineRequester>().Request("3940", g)), cb)));
        // 4040 is unknown in both versions: null, not "".
        Assert.Null(Await<string>(cb => sources.Request("4040", cb)));
        Assert.False(Await<bool>(cb => c.Resolve<ISceneSourceSaver>().Save("4040", "<Document />", cb, SourceSaverRequestType.GUIDELINE, "{}")));
    }

    /// <summary>
    /// Each category may appear only once; ToDictionary throws ArgumentException on a duplicate.
    /// </summary>
    static Dictionary<ElementFilter.FilterCategory, List<string>> Filter(params (ElementFilter.FilterCategory, string[])[] parts) =>
        parts.ToDictionary(p => p.Item1, p => p.Item2.ToList());

    List<ICatalogItem> Items(DiContainer c, Dictionary<ElementFilter.FilterCategory, List<string>> filter, out List<string> missing, int perPage = 50)
    {
        var itemFilter = c.Resolve<ElementFilterFactory<ICatalogItemFilter>>().Create(filter);
        // Only the V5 filter type has a page size; for V4, perPage has no effect.
        if (itemFilter is CatalogItemFilter v5Filter) v5Filter.ItemsPerPage = perPage;
        List<string> notFound = null;
        // The missing ids arrive as the callback's second argument and are captured before cb
        // marks the call done.
        var items = Await<List<ICatalogItem>>(cb => c.Resolve<IElementListRequester<ICatalogItem, ICatalogItemFilter>>().Request(itemFilter, (l, m) => { notFound = m; cb(l); }));
        missing = notFound;
        return items;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S20_ItemsByIdAndTheMissingOnes(bool v5)
    {
        var c = Session(v5);
        var items = Items(c, Filter((ElementFilter.FilterCategory.ID, new[] { "1001", "1003", "9999" }),
            (ElementFilter.FilterCategory.GUIDELINE_ID, new[] { "3939" }),
            (ElementFilter.FilterCategory.REQUEST_TYPE, new[] { CatalogItemRequestType.GUIDELINE_LOAD.ToString() })), out var missing);
        // Sorted by name, because the requester's order is not part of the check.
        Assert.Equal(new[] { "Serum 30ml", "Wall shelf 120" }, items.Select(i => i.Name).OrderBy(n => n));
        // 9999 matches no item, so it is the only id reported missing.
        Assert.Equal(new[] { "9999" }, missing);
    }

    // V5 reads the pages of X-Total-Count; V4 searches through /data/search/getlist.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S20_SearchIsReadPageByPage(bool v5)
    {
        var c = Session(v5);
        var items = Items(c, Filter((ElementFilter.FilterCategory.IS_ARCHIVED, new[] { "false" }), (ElementFilter.FilterCategory.TYPES, new[] { "product", "tester", "furniture", "accessory" }),
            (ElementFilter.FilterCategory.REQUEST_TYPE, new[] { CatalogItemRequestType.SEARCH.ToString() })), out _, perPage: 3);
        // With 3 items per page, the eight V5 results take three pages (3 + 3 + 2). A wrong page
        // count loses the last ones.
        Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1007", "1008", "1009", "1030" }, items.Select(i => i.Id).OrderBy(n => n));
    }

    // S21 (with S22 and S23 V5): a guideline load asks for the items' asset bundles and composite sources.
    [Fact]
    public void S21_ItemsAreCompletedWithAssetsAndCompositeSources()
    {
        var c = Session(true);
        var items = Items(c, Filter((ElementFilter.FilterCategory.ID, new[] { "1001", "1005" }),
            (ElementFilter.FilterCategory.GUIDELINE_ID, new[] { "3939" }),
            (ElementFilter.FilterCategory.REQUEST_ASSET, new[] { "true" }), (ElementFilter.FilterCategory.REQUEST_COMPOSITE_SOURCE, new[] { "true" }),
            (ElementFilter.FilterCategory.REQUEST_TYPE, new[] { CatalogItemRequestType.GUIDELINE_LOAD.ToString() })), out _);
        Assert.EndsWith("/files/assets/501.json", items.Single(i => i.Id == "1001").Model3D.Asset.Url);
        Assert.StartsWith("<Document", items.Single(i => i.Id == "1005").CompositeSource);
    }

    [Fact]
    public void S23_V4CompositeSource()
    {
        var c = Session(false);
        Assert.StartsWith("<Document", Await<string>(cb => c.Resolve<ICompositeSourceRequester>().Request("1005", null, cb)));
    }

    [Fact]
    public void S24_ItemVariants()
    {
        var c = Session(true);
        var variants = Await<List<IItemVariants>>(cb => c.Resolve<IItemVariantsRequester>().Request(new List<string> { "1001", "1002" }, cb));
        Assert.Equal("v-1001-m3d", variants.Single().DefaultVariantIds.Mannequin);
    }

    [Theory]
    [InlineData(true, "Catalog", "201,202")]
    [InlineData(false, "Catalog", "201,202")]
    [InlineData(true, "Personal", "401")]
    [InlineData(false, "Personal", "402")]
    public void S19_FolderLists(bool v5, string type, string expected)
    {
        var c = Session(v5);
        var filter = c.Resolve<ElementFilterFactory<IFolderItemFilter>>().Create(Filter(
            (ElementFilter.FilterCategory.GUIDELINE_ID, new[] { "3939" }), (ElementFilter.FilterCategory.REQUEST_TYPE, new[] { type })));
        var folders = Await<List<IFolderItem>>(cb => c.Resolve<IElementListRequester<IFolderItem, IFolderItemFilter>>().Request(filter, (l, _) => cb(l)));
        // Folder 101 is left out in every case, so each row compares only the remaining ids,
        // sorted.
        Assert.Equal(expected, string.Join(",", folders.Select(f => f.Id).Where(id => id != "101").OrderBy(id => id)));
    }

    [Theory]
    [InlineData(true, "http://h/catalog/1001")]
    [InlineData(false, "http://h/#/item/edit?itemId=1001")]
    public void S35_ItemSheetUrl(bool v5, string expected)
    {
        Assert.Equal(expected, Session(v5).Resolve<IItemSheetUrlProvider>().GetUrl("http://h", "1001"));
    }

    // S32 from the start: the session's instance at a production-style (dotted) host with no DNS entry, reached through the
    // code's proxy setting (`-proxy manual -url <stand-in>`, as StandaloneManager sets it), so the release build keeps a local
    // backup. The session ends on the server: the save is refused (401), every request is blocked and the scene is backed up;
    // the next start offers the backup, and its OK loads it.
    [Fact]
    public void S32_TheSceneBackedUpWhenRequestsAreBlockedIsOfferedAtTheNextStart()
    {
        var store = Fixture.Api.Store;
        string token = null;
        void Start()
        {
            // Each start issues a fresh token, so the session ended in the first run does not
            // block the second.
            lock (store.Sync) token = store.IssueToken(store.FindUser("anna.v5@company.example"), "local");
            var proxy = Player.LoadDisplayScene().Container.Resolve<IHttpProxy>();
            (proxy.Mode, proxy.Url) = (ProxyMode.MANUAL, Fixture.Api.Url);
            // The unresolvable host forces every request through the manual proxy, and the fresh
            // token replaces the fixture's.
            GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session().Replace(Fixture.Api.Url, "http://local.lorredor.invalid").Replace(ApiFixture.V5Token, token));
        }
        var backups = System.IO.Path.Combine(Application.persistentDataPath, "backup", "local");
        try
        {
            Start();
            Assert.True(RunUntil(Player.IsSceneReady, 60));
            Console("Select(3)\nDelete(false)\n");
            System.Threading.Thread.Sleep(1000);   // a backup file is named by the second: a save in the second of the backup's setup writes none
            // Ending the session on the server makes the next save come back 401, which triggers
            // the backup.
            lock (store.Sync) store.EndSession(store.CheckToken(token));
            SceneManager.GetInstance().Save();   // the toolbar's Save
            // Exactly one backup for guideline 3939 is expected in the user's backup folder.
            Assert.True(RunUntil(() => System.IO.Directory.Exists(backups) && System.IO.Directory.GetFiles(backups, "3939_*.sceneBak").Length == 1, 10));
            Assert.True(Shows("Your session has ended."));   // the notice in the locale's words
            // A new play session, then the same start sequence with another new token.
            NewPlay();
            Start();
            LORREDOR.UI.PopupWindow popup = null;
            Assert.True(RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<LORREDOR.UI.PopupWindow>()) != null, 60));
            Assert.StartsWith("A local backup (", popup.content.text);
            popup.okButton.onClick.Invoke();
            Assert.True(RunUntil(Player.IsSceneReady, 30));
            // The node deleted before the backup is absent or deleted after the backup loads.
            Assert.True(N(3) == null || N(3).IsDeleted);
            // A loaded backup leaves the scene marked altered, since the server copy does not have
            // its changes.
            Assert.True(CommandManager.GetInstance().IsSceneAltered);
        }
        finally
        {
            // Clean-up runs even on failure. The backup folder is deleted, and the session of the
            // last issued token is ended.
            if (System.IO.Directory.Exists(backups)) System.IO.Directory.Delete(backups, true);
            lock (store.Sync) store.EndSession(store.CheckToken(token));
        }
    }

    // The ServicesManager as GuidelineManager instantiates it from Resources/Prefabs/Managers.
    static ServicesManager Services(DiContainer c) =>
        c.InstantiatePrefab(Resources.Load("Prefabs/Managers/ServicesManager"), new GameObjectCreationParameters { Name = "ServicesManager" })
            .GetComponent<ServicesManager>();

    // S36 (and S16's folder list) from the Display scene's library panel: "Serum" typed into its search field and Return
    // list the catalog search's items; the personal folder lists its guidelines; the store components tree its components.
    [Fact]
    public void S36_V5LibrarySearchAndFolderTreesListWhatTheServicesFind()
    {
        OpenGuideline(Fixture.V5Session());
        // Labels under the named tree, sorted and joined, so the comparison ignores display order.
        // The same text serves as the failure message.
        string Listed(string tree) => string.Join(", ", UnityEngine.Object.FindObjectsOfType<LORREDOR.UI.TreeViewItemDrawer>()
            .Where(i => i.GetComponentInParent<LORREDOR.UI.TreeViewDrawer>().name == tree).Select(i => i.label.text).OrderBy(n => n));
        var search = UnityEngine.Object.FindObjectOfType<LORREDOR.UI.SearchController>();
        // The field is selected first so the Return key goes to it.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(search.searchField.gameObject);
        search.searchField.text = "Serum";
        Host.PressKeys(KeyCode.Return);
        Assert.True(RunUntil(() => Listed("Catalog") == "Serum 30ml, Serum tester", 10), Listed("Catalog"));
        OpenFolder("Anna's guidelines", "UserGuidelines");
        Assert.True(RunUntil(() => Listed("UserGuidelines") == "Scene globals, Spring window", 10), Listed("UserGuidelines"));
        OpenFolder("Acme Beauty", "StoreComponents");
        OpenFolder("Store fixtures", "StoreComponents");
        Assert.True(RunUntil(() => Listed("StoreComponents") == "Modular window", 10), Listed("StoreComponents"));
    }

    [Fact]
    public void S36_V4MarketsAndSearchViaServicesManager()
    {
        var services = Services(Session(false));
        var markets = Await<VO_Market[]>(cb => services.GetAllMarketsList(cb));
        Assert.Equal(new[] { "France", "United States" }, markets.Select(m => m.name));
        var datasets = Await<List<IElement>>(cb => services.GetTurnoverDatasets((l, _) => cb(l)));
        Assert.NotNull(datasets);
    }

    // S37: the figures the stand-in computes from its sales data (turnover.json) for the filter of the one dataset found
    // (the other is archived), over Q1 2026.
    [Fact]
    public void S37_V4TurnoverData()
    {
        var services = Services(Session(false));
        // Assert.Single returns the one element; the cast throws if it is another type.
        var dataset = (Turnover_Dataset_VO)Assert.Single(Await<List<IElement>>(cb => services.GetTurnoverDatasets((l, _) => cb(l))));
        Turnover_Data_Filter_VO Filter(string segment, string value)   // the dataset's filter with one segment value chosen
        {
            // Every filter gets the same period bounds; only the chosen segment differs.
            var f = new Turnover_Data_Filter_VO(dataset.filter) { dateStart = "1767225600", dateEnd = "1775001600" };
            f.segmentation[segment] = new SerializableDictionary<int, string> { { 0, value } };
            return f;
        }
        var zones = new SerializableDictionary<int, List<string>> { { 1, new List<string> { "SER-30" } }, { 2, new List<string> { "SCA-01", "LOT-OLD" } } };
        // Zone 1 is 4800 / 6000 = 80%. Zone 2 is 1200 / 6000 = 20%, and LOT-OLD adds nothing in
        // France.
        Assert.Equal(new[] { 80f, 20f }, Await<List<float>>(cb => services.GetTurnoverPerZone(zones, Filter("market", "France"), cb)));   // 4800 and 1200 of France's 6000
        var colors = Await<Dictionary<string, Color>>(cb => services.GetItemsTurnoverColors(new List<string> { "SER-30", "SCA-01", "LOT-OLD" }, Filter("market", "France"), cb));
        Assert.Equal(new[] { "SER-30", "SCA-01" }, colors.Keys);   // LOT-OLD is not sold in France
        // SCA-01 sells 1200 / 4800 = 0.25 of the best seller: red 0.25 x 255 ≈ 64, green 0.75 x
        // 255 ≈ 191.
        Assert.Equal((new Color(1, 0, 0), new Color(64 / 255f, 191 / 255f, 0)), (colors["SER-30"], colors["SCA-01"]));   // the best seller red; 1200 / 4800 of the way
        var values = Await<SerializableDictionary<string, string>>(cb => services.GetSegmentationValues("pos_name", Filter("market", "France"), cb));
        Assert.Equal(new[] { "Paris Opera", "Lyon Part-Dieu" }, values.Keys);
        var periods = Await<SerializableDictionary<int, SerializableDictionary<int, double>>>(cb => services.GetTurnoverFilteredPeriods(Filter("pos_name", "Lyon Part-Dieu"), cb));
        Assert.Equal(new[] { 1769904000d, 1772323200d }, periods[0].Values);   // Lyon's first sales: February 2026
        // Exactly two period entries come back for Lyon's filter.
        Assert.Equal(2, periods.Count);
    }
}
