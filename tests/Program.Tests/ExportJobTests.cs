using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Exports (create, then ping until done), composite exports and the what's-new posts.
public class ExportJobTests : SessionSceneTest
{
    public ExportJobTests(ApiFixture fixture) : base(fixture) { }

    // The main authoring camera's view, as PNGExportModelBuilder fills the model.
    static IPNGExportModel PngModel(Zenject.DiContainer c)
    {
        var model = c.Resolve<ExportModelFactory<IPNGExportModel>>().Create();
        model.SetUseMainAuthoringCamera(true);
        model.SetUseUserAuthoringCameras(false);
        model.SetUseHdRaycaster(false);
        model.SetExportCamera(c.Resolve<ExportCameraFactory>().Create(60f, 0.1f, new Vector3(1, 2, 3), Vector3.zero));
        model.SetUISettings(new ExportUISettings { ShowGrid = true });
        // The uid the main authoring camera has in the saved source.
        model.SetCameraIdsBatches(new List<List<string>> { new List<string> { "Camera_Authoring_View" } });
        return model;
    }

    // S33: a PNG export as PNGExportModelBuilder sends it; the handler pings until the job is done, and the result file
    // is fetched as NotificationManagerDownload does. V4's job answers "pending" once: the handler pings again 5 s later.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S33_ExportIsCreatedAndPolledUntilDone(bool v5)
    {
        var c = Session(v5);
        // V4 answers "pending" on the first ping and V5 never does.
        Fixture.Api.Store.ExportPollsBeforeDone = v5 ? 0 : 1;
        try
        {
            var model = PngModel(c);
            var handler = c.Resolve<ExportHandlerFactory>().Create("3939", ExportType.PNG);
            var (success, url) = Await<(bool, string)>(cb => handler.CreateExport(model, (ok, u, _) => cb((ok, u))));
            Assert.True(success);
            var file = Await<IHttpResponse>(cb => c.Resolve<INetwork>().SendRequestAsync(url, cb));
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, file.Bytes.Take(4));
        }
        finally
        {
            // Put back to 1, the value the other tests leave it at, even when an assertion fails.
            Fixture.Api.Store.ExportPollsBeforeDone = 1;
        }
    }

    // S34: V5 creates the composite item and answers its item sheet; V4 answers the composite's URL.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S34_CompositeIsExported(bool v5)
    {
        var c = Session(v5);
        var url = Await<string>(cb => c.Resolve<ICompositeExporter>().Export("<Document><children /></Document>", cb));
        string id;
        // The composite is taken to be the newest stored item, read under the store's lock.
        lock (Fixture.Api.Store.Sync) id = (string)Fixture.Api.Store.Items.Last()["id"];
        Assert.Equal(v5 ? Fixture.Api.Url + "/catalog/" + id : Fixture.Api.Url + "/#/item/edit?itemId=" + id, url);
        lock (Fixture.Api.Store.Sync) Assert.Equal("<Document><children /></Document>", Fixture.Api.Store.CompositeSources[id]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void S29_NewFeatures(bool v5)
    {
        var posts = Await<List<Post>>(cb => Session(v5).Resolve<INewFeaturesRequester>().Request(cb));
        // V5 returns no posts.
        Assert.Equal(v5 ? new string[0] : new[] { "Local stand-in" }, posts.Select(p => p.Title));
    }

    // Fault: V5 serves PNG exports only; any other type fails at once, without a request.
    [Fact]
    public void S33_V5OtherExportTypesFail()
    {
        var c = Session(true);
        var model = PngModel(c);
        var (success, url) = Await<(bool, string)>(cb => c.Resolve<ExportHandlerFactory>().Create("3939", ExportType.PDF).CreateExport(model, (ok, u, _) => cb((ok, u))));
        Assert.False(success);
        // The failure carries no URL.
        Assert.Null(url);
    }
}
