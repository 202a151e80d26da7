/*
 * Each test opens the guideline through Load, asks the AssetManager singleton for resources, and
 * pumps frames with RunUntil until its callbacks have answered. The test then checks the results,
 * the requests the fake API recorded, and the reference counts that decide when a cached entry is
 * dropped. Request counts are first read as a baseline, because the recorded requests also include
 * those made while the guideline loaded. Only requests made after that baseline are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Resources;
using UnityEngine;
using Xunit;

// The asset manager on the Display scene (guideline 3939: shelf 1003 holding products 2 and 3, both catalog item 1001):
// catalog items → library entries, textures, asset bundles, each asked for as VariantCreator / DummyLibItem ask.
[Collection("api")]
public class AssetJobTests : SceneTest
{
    public AssetJobTests(ApiFixture fixture) : base(fixture) { }

    void Load()
    {
        OpenGuideline(Fixture.V5Session());
    }

    /// <summary>
    /// Filters under the store's Sync lock, and ToList copies the matches there, so requests
    /// recorded later do not change the returned list.
    /// </summary>
    List<LorredorApi.RequestRecord> Requests(string path)
    {
        lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.Requests.Where(r => r.Path == path).ToList();
    }


    [Fact]
    public void D10_LibEntriesAskedTogetherComeFromOneSearchAndAreReferenceCounted()
    {
        Load();
        // This is the baseline: Skip(searches) below keeps only the searches caused by the two
        // requests made here.
        var searches = Requests("/api/privates/items/search").Count;
        LibEntry scarf = null, archived = null;
        // This counts callbacks, not non-null entries: the disabled item still answers, with null,
        // so waiting for 2 cannot hang on it.
        int answers = 0;
        AssetManager.GetInstance().RequestLibEntry("1008", null, e => { scarf = e; answers++; });
        // Both requests are made before any frame runs; Assert.Single below then shows they were
        // sent in one search, not two.
        AssetManager.GetInstance().RequestLibEntry("1006", null, e => { archived = e; answers++; });
        Assert.True(RunUntil(() => answers == 2));
        var search = Assert.Single(Requests("/api/privates/items/search").Skip(searches));
        Assert.Contains("1008", search.Body);
        Assert.Contains("1006", search.Body);
        Assert.Contains("3939", search.Body);                   // the guideline context filter
        Assert.Equal("Silk scarf", scarf.CatalogItem.Name);    // items.json
        Assert.Same(scarf, LibEntry.GetLibEntry("1008"));
        Assert.Null(archived);                                  // disabled: left out by the enabled filter
        // 1001 is referenced by products 2 and 3; the entry leaves the library with its last reference.
        var serum = LibEntry.GetLibEntry("1001");
        // Comparing as sets ignores the order in which the two products registered their
        // references.
        Assert.Equal(new HashSet<Transform> { N(2).transform, N(3).transform }, new HashSet<Transform>(serum.NonDeletedReferences));
        N(2).DestroyAssetTransformGameobject();
        // The same object is still returned, so dropping one of two references neither removes nor
        // reloads the entry.
        Assert.Same(serum, LibEntry.GetLibEntry("1001"));
        N(3).DestroyAssetTransformGameobject();
        Assert.Null(LibEntry.GetLibEntry("1001"));
    }

    [Fact]
    public void D11_TexturesComeWithTheirMeanColourAndAFailureGivesTheDefault()
    {
        Load();
        var am = AssetManager.GetInstance();
        Texture2DResource scarf = null, missing = null;
        string good = Fixture.Api.Url + "/files/images/1008-tex.png?x=1", bad = Fixture.Api.Url + "/files/none/1.png?x=1";
        am.RequestTexture(new ImageAsset("1008-tex", good, good), (r, url) => scarf = r, true, false);
        am.RequestTexture(new ImageAsset("none", bad, bad), (r, url) => missing = r, true, false);
        // Both callbacks must give a non-null resource: a failed download still answers, with the
        // default texture and white.
        Assert.True(RunUntil(() => scarf != null && missing != null));
        // A 16x16 PNG in 1008's colour #C04060 with a darker 1-pixel frame: the four samples at (5|10, 5|10) are inside.
        Assert.Equal(16, scarf.texture.width);
        // 0xC0 is 192, and 192/255 ≈ 0.753; with 0x40 (64/255 ≈ 0.251) and 0x60 (96/255 ≈ 0.376),
        // each channel is compared to 3 decimal places.
        Assert.Equal(0xC0 / 255f, scarf.meanColor.r, 3);
        Assert.Equal(0x40 / 255f, scarf.meanColor.g, 3);
        Assert.Equal(0x60 / 255f, scarf.meanColor.b, 3);
        Assert.NotNull(missing.texture);
        Assert.Same(am.m_defaultTexture, missing.texture);
        Assert.Equal(Color.white, missing.meanColor);
        // Ref-counted: one reference per asker; released twice it is gone.
        Assert.Same(scarf, am.GetTexture("1008-tex"));
        am.RemoveReferenceOnTexture("1008-tex");
        am.RemoveReferenceOnTexture("1008-tex");
        Assert.Null(am.GetTexture("1008-tex"));
    }

    [Fact]
    public void D12_AnAssetBundleIsDownloadedOnceThenReadFromTheFileCacheUntilItsChecksumChanges()
    {
        Load();
        string url = Fixture.Api.Url + "/files/assets/520.json";
        // Waits on the done flag rather than on a non-null bundle, so a null result still ends the
        // wait and is caught by the assertions after it.
        AssetBundle Fetch(string checksum)
        {
            AssetBundle bundle = null;
            bool done = false;
            AssetManager.GetInstance().RequestAssetBundle("520", url, checksum, (b, u) => { bundle = b; done = true; });
            Assert.True(RunUntil(() => done));
            return bundle;
        }
        int downloads = Requests("/files/assets/520.json").Count;
        // A new GUID cannot match any checksum cached earlier, so the first Fetch must download;
        // the second Fetch with the same value must read the file cache.
        string first = Guid.NewGuid().ToString("N");
        var content = new Model3DAssetbundleContent(Fetch(first));
        Assert.Equal("Mannequin", content.Root.name);
        Assert.Contains("placeholder", content.ShaderDictionaryJson.text);
        Assert.Equal(new[] { "idle", "walk", "wave" }, content.AnimationClips.Select(c => c.name));
        Assert.NotNull(Fetch(first));
        // Two fetches with one checksum give one download, downloads + 1; the third fetch's new
        // checksum forces a second download, downloads + 2.
        Assert.Equal(downloads + 1, Requests("/files/assets/520.json").Count);
        Assert.NotNull(Fetch(Guid.NewGuid().ToString("N")));
        Assert.Equal(downloads + 2, Requests("/files/assets/520.json").Count);
    }
}
