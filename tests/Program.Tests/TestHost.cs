using System;
using LorredorApi;
using UnityEngine;
using Xunit;
using Zenject;

// One API stand-in for the whole test run, on a free loopback port, seeded with the sample data.
public sealed class ApiFixture : IDisposable
{
    public Server Api { get; } = Server.Start(0, Server.SampleData);

    public ApiFixture()
    {
        Environment.SetEnvironmentVariable("LORREDOR_DOWNLOADS_URL", Api.Url + "/update");
        Environment.SetEnvironmentVariable("LORREDOR_ANALYTICS_URL", Api.Url + "/analytics");
    }

    public const string V5Token = "eyJhbGciOiJub25lIiwidHlwIjoiSldUIn0.eyJzdWIiOiJ1LWFubmEiLCJlbWFpbCI6ImFubmEudjVAY29tcGFueS5leGFtcGxlIiwiaW5zdGFuY2UiOiJsb2NhbCIsImp0aSI6InNlZWQtYW5uYSIsImlhdCI6MTczNTY4OTYwMCwiZXhwIjo0MTAyNDQ0ODAwfQ.c3RhbmQtaW4";
    public const string V4Cookie = "session=v4seedsession00000000000000000001;lorredor-login=v4seedlogin000000000000000000001";

    public string V5Session(string element = "GuidelineId=3939") =>
        $"{element}|_|ClientBaseUrl={Api.Url}|_|instanceName=local|_|apiVersion=v5|_|apiUrl={Api.Url}/api|_|token={V5Token}|_|locale=en_US";

    public string V4Session(string element = "GuidelineId=3939") =>
        $"{element}|_|ClientBaseUrl={Api.Url}|_|instanceName=local|_|Cookie={V4Cookie}|_|locale=en_US";

    public void Dispose() => Api.Stop();
}

[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture> { }

// Every test class that builds a scene derives from this: the Unity stand-in's scene is emptied before each test.
[Collection("api")]
public abstract class SceneTest : IDisposable
{
    protected readonly ApiFixture Fixture;

    protected SceneTest(ApiFixture fixture)
    {
        Fixture = fixture;
        Host.Reset();
        Host.FrameSeconds = 0.005f;
    }

    // Runs frames until the condition holds (at most the given seconds of real time).
    protected static bool RunUntil(Func<bool> condition, float seconds = 20f) =>
        Host.Run(condition, (int)(seconds / Host.FrameSeconds));

    public void Dispose() => Host.Reset();
}
