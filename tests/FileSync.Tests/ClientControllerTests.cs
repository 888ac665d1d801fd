/*
 * Checks the client endpoints over HTTP against the shared test server. Registration is a
 * handshake: the first report of an unknown id is refused with "重试", the second returns a
 * 32-character token, and later reports must send it. RegName leaves the token as the text "NULL",
 * and Update lists /Data files only for a client version other than the server's.
 */
using Com.Valrara.Common.Entity;

namespace FileSync.Tests;

[Collection("server")]
public class ClientControllerTests(ServerFixture server)
{
    [Fact]
    public async Task Rpt_AddsUnknownClient_ThenHandsOutToken_ThenRequiresIt()
    {
        var id = ServerFixture.NewId();
        var report = new ClientWebEntity { Id = id, MachineName = "pc" };

        var (ok, body) = await server.Call("Client/Rpt", report);
        Assert.False(ok);
        Assert.Equal("重试", (string)body!["message"]!);
        Assert.False((bool)body["state"]!);

        (ok, body) = await server.Call("Client/Rpt", report);
        Assert.True(ok);
        var token = (string)body!["token"]!;
        Assert.Equal(32, token.Length);
        // The fixture serves on loopback, so the recorded IP is the test's own address.
        Assert.Equal("127.0.0.1", (string)body["ip"]!);

        (ok, body) = await server.Call("Client/Rpt", report);
        // Without the token header the now-registered client is refused.
        Assert.False(ok);
        Assert.Equal("认证失败，Token不匹配", (string)body!["message"]!);

        (ok, body) = await server.Call("Client/Rpt", report, token);
        Assert.True(ok);
        Assert.Equal(token, (string)body!["token"]!);
    }

    [Fact]
    public async Task Rpt_WithoutId_IsRefused()
    {
        var (ok, body) = await server.Call("Client/Rpt", new { MachineName = "pc" });
        Assert.False(ok);
        Assert.Equal("客户端编号不能为空。", (string)body!["message"]!);
    }

    [Fact]
    public async Task RegName_RenamesAndSetsTokenNull_WhichRptAnswers()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);

        var (ok, body) = await server.Call($"Client/RegName?clientId={id}&clientName=renamed");
        Assert.True(ok);
        Assert.Equal("renamed", (string)body!["name"]!);
        Assert.Equal("1.1.0.0", (string)body["clientVersion"]!);
        Assert.Equal("NULL", (string)body["token"]!);

        (ok, body) = await server.Call("Client/Rpt", new { Id = id }, token);
        Assert.False(ok);
        Assert.Equal("NULL", (string)body!["message"]!);
    }

    [Fact]
    public async Task Update_ListsDataFiles_WhoseUrlsDownload_OnlyForOtherVersions()
    {
        var dataDir = Path.Combine(AppContext.BaseDirectory, "Data");
        // A fresh name keeps this file apart from files other tests put in Data.
        var name = ServerFixture.NewId() + ".config";
        File.WriteAllText(Path.Combine(dataDir, name), "<config/>");

        var (_, body) = await server.Call("Client/Update?clientVersion=0.0.0.1");
        var version = (string)body!["verison"]!;
        var file = body["files"]!.AsArray().Single(f => (string)f!["fileName"]! == name)!;
        Assert.Equal("/Data/" + name, (string)file["url"]!);
        Assert.Equal("<config/>", await server.Http.GetStringAsync((string)file["url"]!));

        (_, body) = await server.Call("Client/Update?clientVersion=" + version);
        // Reporting the server's own version gets an empty file list.
        Assert.Empty(body!["files"]!.AsArray());
    }
}
