/*
 * Calls the server through HttpUtil to check posting, getting, uploading and downloading end to
 * end. Tokens come from a real registration, and uploads go to a task whose To folder is a fresh
 * temp directory.
 */
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;
using Newtonsoft.Json;

namespace FileSync.Tests;

[Collection("server")]
public class HttpUtilTests(ServerFixture server)
{
    [Fact]
    public async Task PostAndGet_ReachTheServer()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);
        var headers = new Dictionary<string, string> { [Data._HeaderTokenName] = token };

        var answer = HttpUtil.Post(server.Url("Client/Rpt"), JsonConvert.SerializeObject(new ClientWebEntity { Id = id }), headers);
        Assert.Equal(id, JsonConvert.DeserializeObject<ClientWebEntity>(answer)!.Id);

        var client = HttpUtil.Get<ClientWebEntity>(server.Url("Upload/GetClient"), headers);
        Assert.Equal(id, client.Id);
        // Without the token header GetClient deserializes to null.
        Assert.Null(HttpUtil.Get<ClientWebEntity>(server.Url("Upload/GetClient")));
    }

    [Fact]
    public async Task UploadFile_StoresTheFileAsSent_AndDownloadFileFetchesIt()
    {
        var id = ServerFixture.NewId();
        var token = await server.Register(id);
        var to = ServerFixture.NewDir();
        var taskId = await server.AddTask(id, new SyncTaskEntity { Id = "0", ClientId = id, Interval = "5", From = "/tmp/a", To = to });
        // A non-ASCII name checks that the file name survives the upload and is echoed in the
        // answer.
        var source = Path.Combine(ServerFixture.NewDir(), "数据.bin");
        // 3000 bytes of varied values, compared byte for byte after upload and after download.
        File.WriteAllBytes(source, Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray());

        var answer = HttpUtil.UploadFile(server.Url("Upload/UploadOne"), source,
            new Dictionary<string, string> { [Data._HeaderTokenName] = token, [Data._HeaderTaskIdName] = taskId });
        Assert.Equal("上传成功！数据.bin", answer);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(to, "数据.bin")));

        var name = ServerFixture.NewId() + ".pdb";
        // Copying into the Data folder makes the file reachable under /Data through the static
        // file middleware.
        File.Copy(source, Path.Combine(AppContext.BaseDirectory, "Data", name));
        var target = Path.Combine(to, "downloaded");
        Assert.Equal("Sucess", HttpUtil.DownloadFile(server.Url("Data/" + name), target));
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
    }
}
