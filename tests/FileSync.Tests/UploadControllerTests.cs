/*
 * Posts to the Upload endpoints of the shared server with real tokens and tasks, and checks where
 * the bytes land. A task with To writes the file there under its own name. A task with an empty To
 * writes under the Upload folder in a subfolder named by client id, and AddTimestamp changes the
 * stored name while keeping the original at its end. Bad tokens and unknown tasks are refused, and
 * read-more lines are written each followed by a newline.
 */
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;

namespace FileSync.Tests;

[Collection("server")]
public class UploadControllerTests(ServerFixture server)
{
    private async Task<(bool ok, string text)> UploadOne(string token, string taskId, string fileName, byte[] content)
    {
        // The multipart part is named "file" and carries the given file name.
        var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", fileName } };
        var request = new HttpRequestMessage(HttpMethod.Post, "Upload/UploadOne") { Content = form };
        request.Headers.Add(Data._HeaderTokenName, token);
        request.Headers.Add(Data._HeaderTaskIdName, taskId);
        var response = await server.Http.SendAsync(request);
        return (response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UploadOne_LandsInTo_OrUnderUploadForTheClient_WithTimestampWhenAsked()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);
        var to = ServerFixture.NewDir();
        var toTask = await server.AddTask(id, new SyncTaskEntity { Id = "0", ClientId = id, Interval = "5", From = "/tmp/a", To = to });
        // An empty To with AddTimestamp "1" sends the file to the per-client Upload folder.
        var uploadTask = await server.AddTask(id, new SyncTaskEntity { Id = "0", ClientId = id, Interval = "5", From = "/tmp/a", To = "", AddTimestamp = "1" });
        var content = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

        var (ok, text) = await UploadOne(token, toTask, "a.bin", content);
        Assert.True(ok, text);
        Assert.Equal("上传成功！a.bin", text);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(to, "a.bin")));

        (ok, text) = await UploadOne(token, uploadTask, "b.bin", content);
        Assert.True(ok, text);
        // The folder path is built from the base folder, Data._UploadPath, a backslash, then the
        // client id.
        var landed = Directory.GetFiles(AppContext.BaseDirectory + Data._UploadPath + "\\" + id).Single();
        Assert.EndsWith("b.bin", landed);
        // The timestamp changes the name, yet it still ends in b.bin.
        Assert.NotEqual("b.bin", Path.GetFileName(landed));
    }

    [Fact]
    public async Task UploadOne_RefusesBadTokenAndUnknownTask()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);

        // The error text includes the token that was refused.
        var (ok, text) = await UploadOne("bad-token", "1", "a.txt", [1]);
        Assert.False(ok);
        Assert.Contains("token已过期：bad-token", text);
        // A freshly reported client holds no token yet, and an empty token header must still be
        // refused.
        await server.Call("Client/Rpt", new ClientWebEntity { Id = ServerFixture.NewId() });
        (ok, text) = await UploadOne("", "1", "a.txt", [1]);
        Assert.Contains("token已过期：", text);

        (ok, text) = await UploadOne(token, "no-such-task", "a.txt", [1]);
        // The token is valid but the task id is unknown.
        Assert.False(ok);
        Assert.Contains("任务未找到", text);
    }

    [Fact]
    public async Task UploadReadMore_WritesTheLinesWithTheirBreaks()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);
        var to = ServerFixture.NewDir();
        var taskId = await server.AddTask(id, new SyncTaskEntity { Id = "0", ClientId = id, Interval = "5", From = "/tmp/a", To = to });

        var (ok, _) = await server.Call("Upload/UploadReadMore", new ReadMoreEntity { FileName = "part.txt", Content = ["l1", "l2"] }, token, taskId);
        Assert.True(ok);
        Assert.Equal("l1\nl2\n", File.ReadAllText(Path.Combine(to, "part.txt")));
        // A name with a parent-folder part still ends up inside To as out.txt.
        await server.Call("Upload/UploadReadMore", new ReadMoreEntity { FileName = "../out.txt", Content = ["l3"] }, token, taskId);
        Assert.True(File.Exists(Path.Combine(to, "out.txt")));
    }

    [Fact]
    public async Task Index_OffersAFileForm()
    {
        var page = await server.Http.GetStringAsync("Upload/Index");
        Assert.Contains("type=\"file\"", page);
        Assert.Contains("/Upload/UploadOne", page);
    }

    [Fact]
    public async Task GetTk_AndGetClient_AnswerForTheRequestToken()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);
        var request = new HttpRequestMessage(HttpMethod.Get, "Upload/GetTk");
        request.Headers.Add(Data._HeaderTokenName, token);
        // GetTk answers with the request's token as plain text.
        Assert.Equal(token, await (await server.Http.SendAsync(request)).Content.ReadAsStringAsync());

        var (_, body) = await server.Call("Upload/GetClient", token: token);
        Assert.Equal(id, (string)body!["id"]!);
    }
}
