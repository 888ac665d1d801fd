/*
 * Hosts the real server from Program.cs on a Kestrel port and gives tests small helpers. Call
 * sends a GET, or a JSON POST when given a body, with optional token and task id headers, and
 * returns success plus the body as JSON. Register performs the two-step report, and AddTask saves
 * a task and returns its id. The collection definition lets every test class in "server" share one
 * instance.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Com.Valrara.Common.Util;
using Microsoft.AspNetCore.Mvc.Testing;

namespace FileSync.Tests;

/// <summary>The server as Program.cs joins it, on a loopback port (Client/Rpt reads the caller's IP).</summary>
public class ServerFixture : WebApplicationFactory<Program>
{
    public HttpClient Http { get; }

    public ServerFixture()
    {
        // Port 0 asks the OS for any free port.
        UseKestrel(0);
        StartServer();
        Http = CreateClient();
    }

    public string Url(string path) => new Uri(Http.BaseAddress!, path).ToString();

    public async Task<(bool ok, JsonNode? body)> Call(string path, object? body = null, string? token = null, string? taskId = null)
    {
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path);
        if (body != null) request.Content = JsonContent.Create(body);
        if (token != null) request.Headers.Add(Data._HeaderTokenName, token);
        if (taskId != null) request.Headers.Add(Data._HeaderTaskIdName, taskId);
        var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // Only JSON bodies are parsed; other text is wrapped as a JSON string so callers can still
        // cast it.
        var json = response.Content.Headers.ContentType?.MediaType == "application/json";
        return (response.IsSuccessStatusCode, json ? JsonNode.Parse(text) : JsonValue.Create(text));
    }

    /// <summary>A new client reports twice: "重试", then its token.</summary>
    public async Task<string> Register(string id)
    {
        await Call("Client/Rpt", new { Id = id, MachineName = "pc-" + id });
        var (_, body) = await Call("Client/Rpt", new { Id = id, MachineName = "pc-" + id });
        return (string)body!["token"]!;
    }

    public async Task<string> AddTask(string clientId, object task)
    {
        var (ok, body) = await Call("Config/SaveTask", task);
        // On failure the assertion shows the server's body.
        Assert.True(ok, body?.ToJsonString());
        return (string)body!["id"]!;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString("N");

    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "filesync-" + NewId());
        Directory.CreateDirectory(dir);
        return dir;
    }
}

/// <summary>
/// xUnit runs the tests in one collection one after another, against a single fixture instance.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
