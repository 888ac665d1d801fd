/*
 * Exercises the Config endpoints for clients and tasks through the shared server, reading
 * ClientService directly to check what was stored, since the server runs in the test's own
 * process. Clients are saved, deleted and copied; tasks are validated, added, updated and deleted,
 * and the stored clients file is read back to check an update was written. Failed calls are
 * checked by the message the server's error middleware returns.
 */
using Com.Valrara.Common.Entity;
using WebApiFileSync.Service;

namespace FileSync.Tests;

[Collection("server")]
public class ConfigControllerTests(ServerFixture server)
{
    /// <summary>
    /// Builds a task with workable defaults; Id "0" is sent, and the id the server hands back is
    /// what later calls use.
    /// </summary>
    private static object Task(string clientId, string interval = "5", string from = "/tmp/from", string id = "0", string? fromUser = null, string to = "") =>
        new SyncTaskEntity { Id = id, ClientId = clientId, Interval = interval, From = from, FromUser = fromUser, To = to };

    [Fact]
    public async Task GetClients_ByGroup_OrEveryGroupedClient_AndGetThisClient_ByIp()
    {
        var id = ServerFixture.NewId();
        var group = ServerFixture.NewId();
        await server.Register(id);
        // Puts the client in a group of its own so GetClients by that group finds only it.
        await server.Call("Config/SaveClient", new { Id = id, Name = "n", Token = "t", ClientGroup = group, ClientNo = "1" });

        var (_, body) = await server.Call("Config/GetClients?group=" + group);
        Assert.Equal(id, (string)body!.AsArray().Single()!["id"]!);

        (_, body) = await server.Call("Config/GetClients");
        // Without a group, the list still includes this grouped client.
        Assert.Contains(body!.AsArray(), c => (string)c!["id"]! == id);

        (_, body) = await server.Call("Config/GetThisClient");
        // All test calls come from the same loopback address, so this client is among those
        // returned.
        Assert.Contains(body!.AsArray(), c => (string)c!["id"]! == id);
    }

    [Fact]
    public async Task SaveClient_UpdatesKnownClient_RefusesTakenGroupNumberAndUnknownClient()
    {
        var (first, second, group) = (ServerFixture.NewId(), ServerFixture.NewId(), ServerFixture.NewId());
        await server.Register(first);
        await server.Register(second);

        var (ok, body) = await server.Call("Config/SaveClient", new { Id = first, Name = "name1", Token = "tk", ClientGroup = group, ClientNo = "7" });
        Assert.True(ok);
        var saved = ClientService.GetClientById(first, null);
        Assert.Equal(("name1", "tk", group, "7"), (saved.Name, saved.Token, saved.ClientGroup, saved.ClientNo));

        (ok, body) = await server.Call("Config/SaveClient", new { Id = second, Name = "name2", ClientGroup = group, ClientNo = "7" });
        // The second client asked for the group and number the first already holds, and is
        // refused.
        Assert.False(ok);
        Assert.Equal("组,编号不能用于佛照顾", (string)body!["message"]!);

        (ok, body) = await server.Call("Config/SaveClient", new { Id = ServerFixture.NewId(), Name = "x" });
        // An id that was never reported is refused too.
        Assert.False(ok);
        Assert.Equal("用户已存在", (string)body!["message"]!);
    }

    [Fact]
    public async Task DeleteClient_RemovesIt()
    {
        var id = ServerFixture.NewId();
        await server.Register(id);
        var (ok, _) = await server.Call("Config/DeleteClient", new { Id = id });
        Assert.True(ok);
        Assert.Null(ClientService.GetClientById(id, null));
    }

    [Fact]
    public async Task CopyClient_CopiesTasks_RefusesSameOrUnknownClients()
    {
        var (from, to) = (ServerFixture.NewId(), ServerFixture.NewId());
        await server.Register(from);
        await server.Register(to);
        var taskId = await server.AddTask(from, Task(from, from: "/tmp/copied"));

        // The copy keeps the task id and From, but the task now belongs to the target client.
        var (ok, body) = await server.Call("Config/CopyClient", new { Id = to, CopyFromId = from });
        Assert.True(ok);
        var copied = ClientService.GetClientById(to, null).Tasks.Single();
        Assert.Equal((taskId, "/tmp/copied", to), (copied.Id, copied.From, copied.ClientId));

        (_, body) = await server.Call("Config/CopyClient", new { Id = to, CopyFromId = to });
        // Same client, unknown source and unknown target are each refused.
        Assert.Equal("相同设备不用拷贝", (string)body!["message"]!);
        (_, body) = await server.Call("Config/CopyClient", new { Id = to, CopyFromId = "unknown" });
        Assert.Equal("源设备未找到", (string)body!["message"]!);
        (_, body) = await server.Call("Config/CopyClient", new { Id = "unknown", CopyFromId = from });
        Assert.Equal("新设备未找到", (string)body!["message"]!);
    }

    [Fact]
    public async Task SaveTask_AddsThenUpdates_GetTasksListsIt_AndClientsJsonKeepsIt()
    {
        var id = ServerFixture.NewId();
        await server.Register(id);
        var taskId = await server.AddTask(id, Task(id));

        // Sending ConfigVersion "0" with an update gets "1" back.
        var (_, body) = await server.Call("Config/SaveTask", new SyncTaskEntity { Id = taskId, ClientId = id, Interval = "9", From = "/tmp/b", To = "", ConfigVersion = "0" });
        Assert.Equal("1", (string)body!["configVersion"]!);

        (_, body) = await server.Call("Config/GetTasks?clientId=" + id);
        var task = body!.AsArray().Single()!;
        Assert.Equal((taskId, "9", "/tmp/b"), ((string)task["id"]!, (string)task["interval"]!, (string)task["from"]!));

        // what the server reads back from clients.json after a restart
        var stored = JsonSave.Read<List<ClientWebEntity>>(ClientService.equipsPath)!.Single(c => c.Id == id);
        Assert.Equal("9", stored.Tasks.Single().Interval);
    }

    /// <summary>
    /// Cases: an interval that is not a number, a zero interval, and a network-share source with no
    /// FromUser.
    /// </summary>
    [Theory]
    [InlineData("x", "/tmp/a", "请输入数字")]
    [InlineData("0", "/tmp/a", "时间必须>0")]
    [InlineData("5", @"\\server\share", "源使用共享目录,请输入用户名")]
    public async Task SaveTask_RefusesBadInput(string interval, string from, string message)
    {
        var id = ServerFixture.NewId();
        await server.Register(id);
        var (ok, body) = await server.Call("Config/SaveTask", Task(id, interval, from));
        Assert.False(ok);
        Assert.Equal(message, (string)body!["message"]!);
        // A refused task must leave the client's task list empty.
        Assert.Empty(ClientService.GetClientById(id, null).Tasks);
    }

    /// <summary>
    /// Both delete endpoints are checked for the same effect.
    /// </summary>
    [Theory]
    [InlineData("Config/DeleteTask")]
    [InlineData("Config/DeleteTask1")]
    public async Task DeleteTask_RemovesTheTask(string path)
    {
        var id = ServerFixture.NewId();
        await server.Register(id);
        var taskId = await server.AddTask(id, Task(id));
        var (ok, _) = await server.Call(path, new { Id = taskId, ClientId = id });
        Assert.True(ok);
        Assert.Empty(ClientService.GetClientById(id, null).Tasks);
    }
}
