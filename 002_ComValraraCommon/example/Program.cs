// The library's example: the part of SyncFileTask's caller.
// Usage: SyncExample <server url> <client id> <folder for task records>
using System.Net;
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;
using Newtonsoft.Json;

if (args.Length < 3)
{
    Console.WriteLine("usage: SyncExample <server url> <client id> <folder for task records>");
    return 1;
}
string server = args[0].TrimEnd('/'), clientId = args[1], recordPath = args[2];
Directory.CreateDirectory(recordPath);
string tokenFile = Path.Combine(recordPath, clientId + ".token");
// On a first run there is no token file, so the report goes out with an empty token header.
string token = File.Exists(tokenFile) ? File.ReadAllText(tokenFile) : "";

// 报备：新客户端先得到"重试"，再报备一次得到Token
ClientWebEntity client = null;
// The loop ends as soon as a report returns a client, and any error message other than "重试" exits
// with code 1.
for (int i = 0; i < 2 && client == null; i++)
{
    try
    {
        string report = JsonConvert.SerializeObject(new ClientWebEntity { Id = clientId, MachineName = Environment.MachineName });
        client = JsonConvert.DeserializeObject<ClientWebEntity>(HttpUtil.Post(server + "/Client/Rpt", report, new() { [Data._HeaderTokenName] = token }));
    }
    catch (WebException ex) when (ex.Response != null)
    {
        // Server errors come back with a JSON body whose message field holds the reason, so it is
        // read from the exception's response.
        string answer = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
        string message = JsonConvert.DeserializeObject<WebApiResponeEntity<object>>(answer).message;
        Console.WriteLine("Client/Rpt: " + message);
        if (message != "重试") return 1;
    }
}
if (client == null) return 1;
token = client.Token;
// The token is kept for the next run, because once a client holds a token the server refuses its
// reports without it.
File.WriteAllText(tokenFile, token);

// These settings are static and shared by every SyncFileTask, so they are set before any task
// starts.
SyncFileTask.OnLog = (log, group) => Console.WriteLine($"[{group}] {log}");
SyncFileTask.TaskRecordPath = recordPath;
SyncFileTask.HowUploadItem = (item, task, more) =>
{
    var headers = new Dictionary<string, string> { [Data._HeaderTokenName] = token, [Data._HeaderTaskIdName] = task.Id };
    // A non-null more carries new lines of a read-more file and is posted as JSON; otherwise the
    // whole file is uploaded.
    return more != null
        ? HttpUtil.Post(server + "/Upload/UploadReadMore", JsonConvert.SerializeObject(more), headers)
        : HttpUtil.UploadFile(server + "/Upload/UploadOne", item.FullName, headers);
};

// The server's task entries become SyncFileTask objects by serializing them and reading them back.
var tasks = JsonConvert.DeserializeObject<List<SyncFileTask>>(JsonConvert.SerializeObject(client.Tasks));
foreach (var task in tasks)
{
    task.Start();
}
Console.WriteLine($"{tasks.Count} task(s) running; press Enter to stop.");
Console.ReadLine();
foreach (var task in tasks)
{
    task.Stop();
}
return 0;
