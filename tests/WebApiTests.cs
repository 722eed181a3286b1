using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using EmbedIO;
using FactoryIO.Scripting;
using FactoryIO.Scripting.Web;
using UnityEngine;
using Xunit;

/// <summary>
/// The web API over real HTTP on 127.0.0.1. The licence refuses, so each test begins behind the check: it runs the
/// steps FioWebServer.StartServer runs once the check has passed (CreateWebServer at the url setting, then RunAsync),
/// and keeps the engine's frames running while it waits for an answer.
/// </summary>
public class WebApiTests : IDisposable
{
    static readonly HttpClient Client = new HttpClient();
    readonly string _url;
    WebServer _server;

    public WebApiTests()
    {
        TestScene.Load();
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        _url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        TestScene.Get<App>().WebServerUrl = _url;
    }

    void StartBehindTheLicence()
    {
        var web = TestScene.Get<FioWebServer>();
        MethodInfo create = typeof(FioWebServer).GetMethod("CreateWebServer", BindingFlags.Instance | BindingFlags.NonPublic);
        _server = (WebServer)create.Invoke(web, new object[] { web.url });
        _ = _server.RunAsync();
    }

    public void Dispose() => _server?.Dispose();

    (HttpStatusCode status, string body) Call(HttpMethod method, string path)
    {
        Task<HttpResponseMessage> answer = Client.SendAsync(new HttpRequestMessage(method, _url + path));
        for (int i = 0; i < 5000 && !answer.Wait(1); i++)
            EngineLoop.Frame();
        return (answer.Result.StatusCode, answer.Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ATagQueryByWildcardAndMemoryTypeAnswersTheMatchingPointsWithTheirValues()
    {
        var button = new BitInput("$Button");
        var light = new BitOutput("$Light");
        var count = new IntInput("$Count");
        var level = new FloatInput(0f, 10f, "$Level");
        foreach (PointIO point in new PointIO[] { button, light, count, level })
            point.GetFreeMemory();
        (button.Name, light.Name, count.Name, level.Name) = ("Reset button", "Reset light", "RESET count", "Level");
        button.Value = true;
        count.Value = 7;
        StartBehindTheLicence();

        (HttpStatusCode status, string body) = Call(HttpMethod.Get, "api/tags?name=*reset*&memoryType=input");

        Assert.Equal(HttpStatusCode.OK, status);
        var tags = JsonDocument.Parse(body).RootElement.EnumerateArray()
            .ToDictionary(t => t.GetProperty("name").GetString(), t => t.GetProperty("value").ToString());
        Assert.Equal(("True", "7"), (tags["Reset button"], tags["RESET count"]));
        Assert.DoesNotContain("Reset light", tags.Keys);
        Assert.DoesNotContain("Level", tags.Keys);
    }

    [Fact]
    public void RunSwitchesTheSceneToRunAndTheTimeScaleRouteSetsTheScenesTimeScale()
    {
        StartBehindTheLicence();

        Call(HttpMethod.Put, "api/run");
        string mode = Call(HttpMethod.Get, "api/mode").body;
        HttpStatusCode scaled = Call(HttpMethod.Put, "api/timescale/2.5").status;

        Assert.Equal("{\"mode\":\"Run\"}", mode);
        Assert.Equal((HttpStatusCode.OK, 2.5f), (scaled, BtDiscreteDynamicsWorld.Instance.TimeScale));
        Assert.Equal("2.5", Call(HttpMethod.Get, "api/timescale").body);
    }

    [Fact]
    public void AKnownPrefabIsPlacedAtThePositionGivenAndAnUnknownOneFailsToPlace()
    {
        var prefab = new GameObject("BoxL");
        prefab.SetActive(false);
        VoxelObject part = prefab.AddComponent<VoxelObject>();
        typeof(VoxelObject).GetField("localVoxels", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(part, new[] { Vector3Int.zero });
        prefab.AddComponent<SteadyComponents>();
        prefab.SetActive(true);
        var edit = TestScene.Get<EditContext>();
        edit.Prefabs.Add("BoxL", prefab);
        string errors = "";
        Application.logMessageReceived += (message, stack, type) => errors += message;
        StartBehindTheLicence();

        Call(HttpMethod.Post, "api/parts/place2?prefab=BoxL&position=2,1,3");
        EngineLoop.RunUntil(() => edit.VoxelObjects.Count > 0, 10);
        // The route queues the placing; an unknown prefab fails as the command runs, with the edit context's error.
        HttpStatusCode unknown = Call(HttpMethod.Post, "api/parts/place2?prefab=NoSuchPart&position=2,1,3").status;
        EngineLoop.RunUntil(() => false, 10);

        VoxelObject placed = Assert.Single(edit.VoxelObjects);
        Assert.Equal(("BoxL", Voxel.GetVoxelFromPosition(new Vector3(2f, 1f, 3f))), (placed.PrefabName, placed.Pivot));
        Assert.Equal(HttpStatusCode.OK, unknown);
        Assert.Contains("Unknown prefab", errors);
    }

    [Fact]
    public void AnUnknownRouteAnswersTheJsonError()
    {
        StartBehindTheLicence();

        (HttpStatusCode status, string body) = Call(HttpMethod.Get, "api/nothing/here");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("{\"error\":\"Error\"}", body);
    }

    [Fact]
    public void WithoutALicenceTheWebServerDoesNotListen()
    {
        var app = TestScene.Get<App>();
        app.WebServer = false;
        app.WebServer = true;

        Assert.True(app.WebServer);
        Assert.Throws<AggregateException>(() => Call(HttpMethod.Get, "api/tags"));
    }
}
