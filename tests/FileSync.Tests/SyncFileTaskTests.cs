/*
 * Tests SyncFileTask without a server by swapping its static upload hook for one that records each
 * file name and read-more batch and returns a chosen answer. xUnit builds a new instance for each
 * test, so each test gets its own record folder. A task created with the same Id reuses the
 * records of earlier runs in that test.
 */
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;

namespace FileSync.Tests;

/// <summary>SyncFileTask's settings are static: these tests run one after another in this class.</summary>
public class SyncFileTaskTests
{
    private readonly List<(string name, ReadMoreEntity? more)> sent = [];
    /// <summary>
    /// The fake upload's answer; tests switch it to a failure text or a success text.
    /// </summary>
    private string answer = "sucess";

    public SyncFileTaskTests()
    {
        SyncFileTask.TaskRecordPath = Path.Combine(ServerFixture.NewDir(), "records");
        SyncFileTask.OnLog = (log, group) => { };
        SyncFileTask.HowUploadItem = (item, task, more) =>
        {
            // Uploads from later timer passes can arrive while the test reads the list, hence the
            // lock.
            lock (sent) sent.Add((item.Name, more));
            return answer;
        };
    }

    private List<string> Sent()
    {
        lock (sent) return sent.Select(s => s.name).Order().ToList();
    }

    /// <summary>Starts a task (its first pass runs before Start returns), takes what it sent, stops it.</summary>
    private List<string> Run(SyncFileTask task)
    {
        lock (sent) sent.Clear();
        // A long interval keeps a second pass from running before Stop.
        task.Interval ??= "3600";
        task.Start();
        task.Stop();
        return Sent();
    }

    private static string Write(string dir, string name, string text = "x")
    {
        var path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void Start_SendsUnrecordedFiles_ThenChangedOnes_AndNeverResendsWhatIsRecorded()
    {
        var from = ServerFixture.NewDir();
        Write(from, "a.txt");
        var b = Write(from, "b.txt");
        var id = ServerFixture.NewId();

        var task = new SyncFileTask { Id = id, From = from, Interval = "1" };
        task.Start();
        // The first pass sends every file not yet in the task's record.
        Assert.Equal(["a.txt", "b.txt"], Sent());
        lock (sent) sent.Clear();
        using var done = new ManualResetEventSlim();
        SyncFileTask.OnLog = (log, group) => { if (log.StartsWith("检测到")) done.Set(); };
        File.AppendAllText(b, "more");
        Assert.True(done.Wait(10000)); // the pass has saved its record
        task.Stop();
        Assert.Equal(["b.txt"], Sent());

        // A new task with the same Id reads the saved record and finds nothing new.
        Assert.Empty(Run(new SyncFileTask { Id = id, From = from }));
        File.AppendAllText(b, "again");
        Assert.Equal(["b.txt"], Run(new SyncFileTask { Id = id, From = from }));
    }

    [Fact]
    public void Filters_ChooseTheFiles()
    {
        var from = ServerFixture.NewDir();
        foreach (var name in new[] { "one.txt", "skip.txt", "img.png", "sub/deep.txt", "ex/no.txt" }) Write(from, name);
        SyncFileTask Task(string check) => new()
        {
            Id = ServerFixture.NewId(), From = from, FileFilter = "*.txt", ExcludeFileName = "skip.txt", ExcludeChildDirection = "ex", CheckChildDirection = check
        };

        // "是" also walks subfolders; skip.txt, the ex folder and the png are left out either way.
        Assert.Equal(["deep.txt", "one.txt"], Run(Task("是")));
        Assert.Equal(["one.txt"], Run(Task("否")));
    }

    [Fact]
    public void DelAfterUpload_DeletesASentFile_AFailedUploadIsKeptAndTriedAgain()
    {
        var from = ServerFixture.NewDir();
        var file = Write(from, "a.txt");
        var id = ServerFixture.NewId();

        // A failure answer keeps the file and leaves it unrecorded, so the next run sends it
        // again.
        answer = "error:server away";
        Assert.Equal(["a.txt"], Run(new SyncFileTask { Id = id, From = from, DelAfterUpload = "是" }));
        Assert.True(File.Exists(file));

        answer = "上传成功！a.txt";
        Assert.Equal(["a.txt"], Run(new SyncFileTask { Id = id, From = from, DelAfterUpload = "是" }));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void ReadMore_SendsEachLineOnce_AndStartsOverWhenTheFileShrinks()
    {
        var from = ServerFixture.NewDir();
        var log = Write(from, "app.log", "a\nb\n");
        var id = ServerFixture.NewId();
        List<string> Lines()
        {
            Run(new SyncFileTask { Id = id, From = from, ReadMore = "是" });
            // Each run makes a single read-more upload, and its lines are returned.
            return sent.Single().more!.Content;
        }

        Assert.Equal(["a", "b"], Lines());
        File.AppendAllText(log, "c\nd\n");
        Assert.Equal(["c", "d"], Lines());
        // The second batch is reported with Start 1 and End 3.
        Assert.Equal((1, 3), (sent.Single().more!.Start, sent.Single().more!.End));
        File.AppendAllText(log, "e\n");
        Assert.Equal(["e"], Lines());
        // Rewriting the file smaller makes the next run send from its first line.
        File.WriteAllText(log, "x\n");
        Assert.Equal(["x"], Lines());
    }
}
