/*
 * Unit tests of library helpers that need no server: file name filters, folder exclusion, the
 * change-collecting FileWatcher, the OffLineCheck backoff, EasyTimer, ExDictionary and FileUtils.
 * Paths are built with the platform separator so the same assertions hold on any OS.
 */
using Com.Valrara.Common;
using Com.Valrara.Common.Util;

namespace FileSync.Tests;

public class LibraryTests
{
    private static readonly char S = Path.DirectorySeparatorChar;

    [Fact]
    public void IsFitFilter_EmptyWildcardOrExactName()
    {
        // An empty pattern matches every name; otherwise a name passes if any one pattern matches
        // it.
        Assert.True(FileUtil.IsFitFilter([""], "any.bin"));
        Assert.True(FileUtil.IsFitFilter(["*.txt", "log*.csv"], "log1.csv"));
        Assert.True(FileUtil.IsFitFilter(["a.png"], "a.png"));
        Assert.False(FileUtil.IsFitFilter(["*.txt", "a.png"], "b.png"));
    }

    [Fact]
    public void IsExclude_ByFolderName_OrWildcardPattern()
    {
        var root = $"{S}data";
        Assert.False(FileUtil.IsExclude("", root, $"{root}{S}ex"));
        // Plain names are split on '|' and match a folder by its name under root.
        Assert.True(FileUtil.IsExclude("ex|tmp", root, $"{root}{S}tmp"));
        Assert.False(FileUtil.IsExclude("ex|tmp", root, $"{root}{S}keep"));
        // A pattern with a separator matches folders below bin, here bin/x/y, but not bin itself.
        Assert.True(FileUtil.IsExclude($"bin{S}*", root, $"{root}{S}bin{S}x{S}y"));
        Assert.False(FileUtil.IsExclude($"bin{S}*", root, $"{root}{S}bin"));
    }

    [Fact]
    public void FileWatcher_KeepsOneChangePerFile_AndClearsOnlyWhatWasSent()
    {
        var dir = ServerFixture.NewDir();
        var file = Path.Combine(dir, "a.txt");
        File.WriteAllText(file, "1");
        var watcher = new FileWatcher(ServerFixture.NewId());

        // Two Changed events and one Deleted event on the same file collapse into one entry, and
        // the folder event is dropped.
        watcher.AddChanges(file, WatcherChangeTypes.Changed);
        watcher.AddChanges(file, WatcherChangeTypes.Changed);
        watcher.AddChanges(file, WatcherChangeTypes.Deleted);
        watcher.AddChanges(dir, WatcherChangeTypes.Changed);
        var snapshot = watcher.GetChanges();
        Assert.Equal(file, snapshot.Single().FullName);

        // The file is touched and its change added again after the snapshot; clearing that
        // snapshot must not remove the newer entry.
        File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
        watcher.AddChanges(file, WatcherChangeTypes.Changed);
        watcher.ClearChange(snapshot);
        Assert.Single(watcher.GetChanges());
        watcher.ClearChange(watcher.GetChanges());
        Assert.Empty(watcher.GetChanges());
    }

    [Fact]
    public void FileWatcher_RecordsFilesWrittenInTheWatchedFolder()
    {
        var dir = ServerFixture.NewDir();
        var watcher = new FileWatcher("");
        // A missing folder is refused with "not_exists" instead of being watched.
        Assert.Equal("not_exists", watcher.WatcherStart(ServerFixture.NewId(), dir + "-missing", "", true, false));
        Assert.Equal("ok", watcher.WatcherStart(ServerFixture.NewId(), dir, "", true, false));

        File.WriteAllText(Path.Combine(dir, "new.txt"), "x");
        // Watcher events arrive on another thread, so the test polls for up to five seconds.
        for (int i = 0; i < 50 && watcher.GetChanges().Count == 0; i++) Thread.Sleep(100);
        watcher.Stop();
        Assert.Equal("new.txt", watcher.GetChanges().Single().Name);
    }

    [Fact]
    public void OffLineCheck_TriesLessOftenTheLongerTheServerIsAway()
    {
        var check = new OffLineCheck();
        // Five failures still allow a try on every check; after the sixth, only every fourth check
        // says yes.
        for (int i = 0; i < 5; i++) check.OffLine();
        Assert.True(check.Check());
        check.OffLine();
        Assert.Equal([false, false, false, true], Enumerable.Range(0, 4).Select(_ => check.Check()));

        // The counter is set directly: at 40 the next check says yes, and at 61 only one check in
        // thirty does.
        check._OffLineTimes = 40;
        Assert.True(check.Check());
        check._OffLineTimes = 61;
        Assert.Equal(1, Enumerable.Range(0, 30).Count(_ => check.Check()));

        // Going online resets the counter, so checks say yes again.
        check.OnLine();
        Assert.True(check.Check());
    }

    [Fact]
    public void EasyTimer_RunsAtOnce_ThenEachInterval_UntilStopped()
    {
        int runs = 0;
        var timer = new EasyTimer();
        // The first run happens inside Start, before it returns.
        timer.Start(() => Interlocked.Increment(ref runs), 1);
        Assert.Equal(1, runs);
        for (int i = 0; i < 50 && runs < 2; i++) Thread.Sleep(100);
        timer.Stop();
        // The pause lets a run already in progress finish before counting; no run may follow Stop.
        Thread.Sleep(200);
        var stoppedAt = runs;
        Thread.Sleep(1500);
        Assert.True(stoppedAt >= 2);
        Assert.Equal(stoppedAt, runs);
    }

    [Fact]
    public void ExDictionary_AddAndReplace_OverwritesAnExistingKey()
    {
        var dict = new ExDictionary<string, int>();
        dict.AddAndReplace("a", 1);
        dict.AddAndReplace("a", 2);
        Assert.Equal(2, dict["a"]);
    }

    [Fact]
    public void FileUtils_FolderAndFileHelpers()
    {
        var dir = Path.Combine(ServerFixture.NewDir(), "d");
        FileUtils.DirNotExistThenCreate(dir);
        var file = Path.Combine(dir, "f.txt");
        FileUtils.FileAppendOrCreate(file, "a");
        FileUtils.FileAppendOrCreate(file, "b");
        Assert.Equal("ab", File.ReadAllText(file));

        // DirDeleteThenCreate leaves the folder in place but empty.
        FileUtils.DirDeleteThenCreate(dir);
        Assert.Empty(Directory.GetFiles(dir));
        File.WriteAllText(file, "x");
        FileUtils.FileExistThenDelete(file);
        Assert.False(File.Exists(file));
        FileUtils.DirExistThenDelete(dir);
        Assert.False(Directory.Exists(dir));
    }
}
