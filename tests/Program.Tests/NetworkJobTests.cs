using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using LorredorApi;
using Zenject;

// Network, sign-in, session and configuration jobs (S01–S13, S30), driven through the Display installers' container
// the way Display3DManager / GuidelineManager.SetClientSessionInfo join them.
[Collection("api")]
public class NetworkJobTests : SceneTest
{
    const string ExpiredToken = "eyJhbGciOiJub25lIiwidHlwIjoiSldUIn0.eyJzdWIiOiJ1LWFubmEiLCJlbWFpbCI6ImFubmEudjVAY29tcGFueS5leGFtcGxlIiwiaW5zdGFuY2UiOiJsb2NhbCIsImp0aSI6InNlZWQtYW5uYS1leHBpcmVkIiwiaWF0IjoxNTc3ODM2ODAwLCJleHAiOjE1Nzc4NDA0MDB9.c3RhbmQtaW4";

    public NetworkJobTests(ApiFixture fixture) : base(fixture) { }

    // The Display scene's container (SceneContext + DisplayInstaller), in a new scene.
    static DiContainer StartScene()
    {
        NewPlay();
        return Installed<DisplayInstaller>();
    }

    // Then the session as GuidelineManager.SetClientSessionInfo installs it: session info, delayed bindings, auth key,
    // API.Url and the V5 / V4 session headers and cookies (without the key: as the screenshoter before its sign-in).
    static DiContainer StartSession(string sessionString, bool startupKey = true)
    {
        var container = StartScene();
        var session = container.Resolve<SessionInfoFromStringFactory>().Create(sessionString);
        var binder = container.Resolve<IDelayedDependencyBinder>();
        container.Resolve<API>().Url = session.ApiUrl;
        binder.InstallSessionInfoInstance(session);
        binder.InstallDelayedBindings(session.IsV5);
        var network = container.Resolve<INetwork>();
        network.SetCommonHeaders("X-LORREDOR-APPLICATION", "DISPLAY EDITOR 3D");
        if (!startupKey)
            return container;
        var key = container.Resolve<IAuthKeyFactory>().Create(((SessionInfoDisplay)session).StartupAuthKeyContent);
        binder.InstallAuthKeyInstance(session.IsV5, key);
        if (session.IsV5)
        {
            network.SetCommonHeaders("X-LORREDOR-INSTANCE", session.InstanceName);
            network.SetCommonHeaders("Authorization", "Bearer " + key.Content);
        }
        else
        {
            network.SetCommonHeaders("Content-Type", "application/x-www-form-urlencoded");
            network.UpdateCookies(key.Content, ';', session.ClientBaseUrl);
        }
        return container;
    }

    Session ServerSession(string key)
    {
        lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.Sessions.TryGetValue(key, out var s) ? s : null;
    }

    static string CookieSession(IAuthenticationKey cookie) => cookie.Content.Split(';')[0].Split('=')[1];

    // The screenshoter's sign-in (ScrM: LogIn(instance, account, password, cb, usurped), then the key from the factory
    // is installed), through the installed bindings.
    static IAuthenticationKey SignIn(DiContainer container, string email, string password, string usurped = null)
    {
        IAuthenticationKey key = null;
        container.Resolve<IAuthentication>().LogIn("local", email, password, content =>
        {
            key = container.Resolve<IAuthKeyFactory>().Create(content);
            container.Resolve<IDelayedDependencyBinder>().InstallAuthKeyInstance(key is IToken, key);
        }, usurped);
        return key;
    }

    [Fact]
    public void S01_AsyncRequestsAnswerOnTheMainThread()
    {
        var network = StartScene().Resolve<INetwork>();
        var mainThread = Thread.CurrentThread.ManagedThreadId;
        var answers = new List<string>();
        for (int i = 0; i < 10; i++)
            network.SendRequestAsync(Fixture.Api.Url + "/files/locales/instance_en_US.csv", r =>
            {
                Assert.Equal(mainThread, Thread.CurrentThread.ManagedThreadId);
                answers.Add(r.StatusDone ? r.Text : null);
            }, i % 2 == 0 ? Priority.MEDIUM : Priority.LOW);
        Assert.True(RunUntil(() => answers.Count == 10));
        Assert.All(answers, a => Assert.StartsWith("instance.name;Local stand-in", a));
    }

    [Fact]
    public void S02_SessionHeadersAndCookiesGoOnEveryRequest()
    {
        var container = StartSession(Fixture.V4Session());
        var network = container.Resolve<INetwork>();
        IHttpResponse response = null;
        network.SendRequestAsync(Fixture.Api.Url + "/data/guideline/get?parameters=<id>3939</id>", r => response = r);
        Assert.True(RunUntil(() => response != null));
        Assert.True(response.StatusDone);
        Assert.Contains("<guideline_vo>", response.Text);
        lock (Fixture.Api.Store.Sync)
            Assert.Equal("DISPLAY EDITOR 3D", Fixture.Api.Store.Requests.Last(q => q.Path == "/data/guideline/get").Headers["x-lorredor-application"]);
    }

    [Fact]
    public void S03_MultipartFormCarriesPartsAndBoundary()
    {
        var factory = StartScene().Resolve<MultipartFormFactory>();
        var form = factory.Create(new Dictionary<string, object>
        {
            { "guidelineFile", new FileParameter(Encoding.UTF8.GetBytes("<Document/>"), "guidelineFile.xml") },
            { "guidelineData", "{}" }
        });
        var contentType = form.ContentTypeHeader.Headers["content-type"][0];
        var boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9);
        var body = Encoding.UTF8.GetString(form.Payload);
        Assert.StartsWith("multipart/form-data; boundary=----------", contentType);
        Assert.Contains("name=\"guidelineFile\"; filename=\"guidelineFile.xml\"\r\nContent-Type: application/octet-stream\r\n\r\n<Document/>", body);
        Assert.Contains("name=\"guidelineData\"\r\n\r\n{}", body);
        Assert.EndsWith("\r\n--" + boundary + "--\r\n", body);
        Assert.NotEqual(boundary, factory.Create(new Dictionary<string, object> { { "a", "b" } }).ContentTypeHeader.Headers["content-type"][0].Split('=')[1]);
    }

    [Fact]
    public void S04_RequestsGoThroughTheManualProxy()
    {
        var container = StartScene();
        var proxy = container.Resolve<IHttpProxy>();
        proxy.Mode = ProxyMode.MANUAL;
        proxy.Url = Fixture.Api.Url;   // the stand-in answers proxied (absolute-form) requests; the host below has no DNS entry
        var response = container.Resolve<INetwork>().SendRequest("http://proxied-host.invalid/files/locales/instance_en_US.csv", MethodType.GET);
        Assert.True(response.StatusDone);
        Assert.StartsWith("instance.name;", response.Text);
    }

    // The right password gives a key the next requests use; a wrong one fails the sign-in (the requesters' failure branch).
    [Fact]
    public void S05_LogInGivesAUsableSessionKeyAndAWrongPasswordFails()
    {
        var v5 = StartSession(Fixture.V5Session(), startupKey: false);
        var token = SignIn(v5, "screenshotter@company.example", "shoot3d", "anna.v5@company.example");
        Assert.Equal("u-anna", ServerSession(token.Content).UserId);
        IUserInfos user = null;
        v5.Resolve<IUserInfosRequester>().Request(u => user = u);   // with the new Bearer header
        Assert.True(RunUntil(() => user != null));
        Assert.Equal("anna.v5@company.example", user.Email);
        Assert.Equal("Authentication fail", Assert.ThrowsAny<Exception>(() => SignIn(v5, "anna.v5@company.example", "wrong")).Message);

        var v4 = StartSession(Fixture.V4Session(), startupKey: false);
        var cookie = SignIn(v4, "screenshotter@company.example", "shoot3d", "bruno.v4@company.example");
        Assert.Equal("bruno.v4@company.example", ServerSession(CookieSession(cookie)).UserId);
        Assert.Equal("Authentication fail", Assert.ThrowsAny<Exception>(() => SignIn(v4, "bruno.v4@company.example", "wrong")).Message);
    }

    [Fact]
    public void S06_LogOutEndsTheServerSession()
    {
        var v5 = StartSession(Fixture.V5Session(), startupKey: false);
        var token = SignIn(v5, "screenshotter@company.example", "shoot3d");
        var v5Done = false;
        v5.Resolve<IAuthentication>().LogOut(() => v5Done = true);
        Assert.True(RunUntil(() => v5Done));
        Assert.Null(ServerSession(token.Content));

        var v4 = StartSession(Fixture.V4Session(), startupKey: false);
        var cookie = SignIn(v4, "bruno.v4@company.example", "display4");
        var v4Done = false;
        v4.Resolve<IAuthentication>().LogOut(() => v4Done = true);
        Assert.True(RunUntil(() => v4Done));
        Assert.Null(ServerSession(CookieSession(cookie)));
    }

    [Fact]
    public void S07_KeepAliveRefreshesATokenCloseToExpiry()
    {
        var container = StartSession(Fixture.V5Session(), startupKey: false);
        IAuthenticationKey key;
        var lifetime = Fixture.Api.Store.TokenLifetime;
        Fixture.Api.Store.TokenLifetime = TimeSpan.FromMinutes(30);
        try { key = SignIn(container, "anna.v5@company.example", "display5"); }
        finally { Fixture.Api.Store.TokenLifetime = lifetime; }
        var token = key.Content;
        container.Resolve<IAuthRefresher>().KeepAlive();
        Assert.True(RunUntil(() => key.Content != token));
        Assert.True(ServerSession(key.Content).Exp > DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds());
    }

    [Fact]
    public void S08_AuthKeysAreParsed()
    {
        var v5 = StartSession(Fixture.V5Session());
        var token = (IToken)v5.Resolve<IAuthKeyFactory>().Create(ApiFixture.V5Token);
        Assert.Equal(4102444800, token.ExpirationTime);
        Assert.IsType<FormatException>(Assert.ThrowsAny<Exception>(() => v5.Resolve<IAuthKeyFactory>().Create("not-a-jwt")).GetBaseException());

        var v4 = StartSession(Fixture.V4Session());
        var cookie = v4.Resolve<IAuthKeyFactory>().Create("other=1; session=a b;lorredor-login=c;");
        Assert.Equal("session=a%20b;lorredor-login=c;", cookie.Content);
    }

    [Fact]
    public void S09_SessionStringsBuildTheSessionInfo()
    {
        var factory = StartScene().Resolve<SessionInfoFromStringFactory>();
        var v4 = factory.Create(Fixture.V4Session("ItemId=i-composite") + "|_|ReadOnly=true");
        Assert.False(v4.IsV5);
        Assert.False(v4.GuidelineContext);
        Assert.Equal("i-composite", v4.ElementId);
        Assert.Equal(Fixture.Api.Url, v4.ApiUrl);
        Assert.Equal("127.0.0.1", v4.InstanceName);
        Assert.True(v4.ForceReadOnly);
        Assert.Equal(LORREDORUrlParser.EnvironmentType.Development, v4.Environment);
        Assert.IsType<ArgumentNullException>(Assert.ThrowsAny<Exception>(() => factory.Create(Fixture.V5Session().Replace("token=", "tok="))).GetBaseException());
        Assert.IsType<ArgumentException>(Assert.ThrowsAny<Exception>(() => factory.Create(Fixture.V5Session() + "|_|ItemId=1")).GetBaseException());
    }

    [Theory]
    [InlineData(false, "bruno.v4@company.example")]
    [InlineData(true, "anna.v5@company.example")]
    public void S10_S11_ConfigIsLoaded(bool v5, string email)
    {
        var container = StartSession(v5 ? Fixture.V5Session() : Fixture.V4Session());
        IUserPrivileges privileges = null; IUserInfos user = null; ILocales locales = null; IItemTypes types = null; bool done = false;
        container.Resolve<IConfigRequester>().Request("3939", (p, u, l, t, hd) => { privileges = p; user = u; locales = l; types = t; done = true; });
        Assert.True(RunUntil(() => done));
        Assert.Equal(email, user.Email);
        Assert.True(privileges.OthersGuidelinesWriteEnabled && privileges.ItemCompositeCreationEnabled && privileges.ItemCompositeUpdateEnabled);
        Assert.EndsWith("application_en_US.csv", locales.Dictionary["en_US"]["application"]);
        Assert.True(types.CompositeObject3D.IsAvailable);
        if (v5) Assert.Equal(("u-anna", "mm", "fr_FR"), (user.Id, user.MeasureUnit, locales.Dictionary.Keys.Max()));   // S11: /privates/me
    }

    [Fact]
    public void S12_TextsAreLocalized()
    {
        var container = StartSession(Fixture.V5Session());
        ILocales locales = null;
        container.Resolve<ILocalesRequester>().Request(l => locales = l);
        Assert.True(RunUntil(() => locales != null));
        var localizer = container.Resolve<ILocalizer>();
        var loaded = false;
        localizer.AddLocalizedTextsAvailableListener(() => loaded = true);
        localizer.LoadLocalize("fr", locales.Dictionary, "mm");
        Assert.True(RunUntil(() => loaded));
        Assert.Equal(Language.fr_FR, localizer.Language);
        Assert.Equal("Annuler", localizer.Localize("Guideline.3D.Dialog.Cancel"));
        Assert.Equal("Serveur local", localizer.Localize("instance.name"));
        Assert.Equal("no.such.key", localizer.Localize("no.such.key"));
        Assert.Equal("31/12/2030", localizer.Localize(new DateTime(2030, 12, 31)));
    }

    [Fact]
    public void S13_ItemTypesAreAvailableAndUsed()
    {
        var container = StartSession(Fixture.V5Session());
        IItemTypes types = null;
        container.Resolve<IItemTypesRequester>().Request(t => types = t);
        Assert.True(RunUntil(() => types != null));
        Assert.True(types.Product.IsAvailable);
        Assert.False(types.Cloth.IsAvailable);
        Assert.True(types.Furniture.IsUsed);    // used in guideline 3939's catalog
        Assert.False(types.Visual.IsUsed);
    }

    // Days left before the block date of a newer required version (0 once it is past: the start is refused).
    [Fact]
    public void S30_UpdateCheckCountsTheDaysLeft()
    {
        var store = Fixture.Api.Store;
        var config = store.UpdateConfig;
        int DaysLeft(int blockInDays)
        {
            store.UpdateConfig = "[{\"blockDisplayDate\":\"" + DateTime.UtcNow.Date.AddDays(blockInDays).ToString("dd/MM/yyyy") +
                                 "\",\"minimalRequiredVersion\":\"99.0.0\",\"notifyDaysDuration\":7}]";
            return StartScene().Resolve<IAppUpdateChecker>().DaysLeftBeforeUpdateRequired();
        }
        try
        {
            Assert.Equal(3, DaysLeft(3));
            Assert.Equal(0, DaysLeft(-1));
        }
        finally { store.UpdateConfig = config; }
        Assert.Equal(-1, StartScene().Resolve<IAppUpdateChecker>().DaysLeftBeforeUpdateRequired());   // sample data: up to date
        Assert.Equal("https://downloads.example/display_windows.exe", StartScene().Resolve<IAppUpdateChecker>().GetUpdateUrl(RuntimePlatform.WindowsPlayer));
    }

    // A 401 (here: the sample data's expired token) blocks every later request with the "session expired" notice; the
    // token refresher reports the expired session itself.
    [Fact]
    public void ExpiredTokenEndsTheSession()
    {
        var container = StartSession(Fixture.V5Session().Replace(ApiFixture.V5Token, ExpiredToken));
        var network = container.Resolve<INetwork>();
        string notice = null; var expired = false; var blocked = false;
        network.NotificationCallback += (level, message) => notice = message;
        network.OnAllRequestsBlocked += () => blocked = true;
        container.Resolve<IAuthRefresher>().OnSessionExpired += () => expired = true;
        container.Resolve<IAuthRefresher>().KeepAlive();
        Assert.True(expired);
        var answered = false; IUserInfos user = new UserInfos();
        container.Resolve<IUserInfosRequester>().Request(u => { user = u; answered = true; });
        Assert.True(RunUntil(() => answered && blocked));
        Assert.Null(user);
        Assert.Equal("guideline.3d.notification.sessionExpired", notice);
        Assert.Null(network.SendRequest(Fixture.Api.Url + "/files/locales/instance_en_US.csv", MethodType.GET));
    }

    // S07 V4 (CookieRefresher): once 120 s have passed, isloggedin answering false (a session ended elsewhere) reports
    // the expired session.
    [Fact]
    public void S07_V4KeepAliveReportsASessionEndedElsewhere()
    {
        var container = StartSession(Fixture.V4Session(), startupKey: false);
        var clock = new Clock();
        container.Rebind<ITimeUtils>().FromInstance(clock);
        var cookie = SignIn(container, "bruno.v4@company.example", "display4");
        var expired = false;
        container.Resolve<IAuthRefresher>().OnSessionExpired += () => expired = true;
        lock (Fixture.Api.Store.Sync) Fixture.Api.Store.Sessions.Remove(CookieSession(cookie));
        clock.Now = 121;
        container.Resolve<IAuthRefresher>().KeepAlive();
        Assert.True(RunUntil(() => expired));
    }

    sealed class Clock : ITimeUtils
    {
        public float Now;
        public float RealTimeSinceStartup => Now;
        public long GetUnixTime() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
