/*
 * Tests three FileUtils helpers against real files, in a new temporary folder per test that is
 * deleted at the end: expiry by creation age, the next free copy name, and a move that refuses a
 * missing source or a taken destination.
 */
using System;
using System.IO;
using Xunit;

public class FileUtilsTests
{
    static string NewFolder()
    {
        // The Guid in N format makes each folder name unique, so tests never see each other's
        // files.
        string d = Path.Combine(Path.GetTempPath(), "fu-" + Guid.NewGuid().ToString("N"));
        FileUtils.IO.CreateFolder(d);
        return d;
    }

    [Fact]
    public void DeleteExpireRemovesOnlyFilesOlderThanTheLimit()
    {
        string d = NewFolder();
        string old = Path.Combine(d, "old.txt"), edge = Path.Combine(d, "edge.txt"), fresh = Path.Combine(d, "fresh.txt");
        foreach (var f in new[] { old, edge, fresh }) File.WriteAllText(f, "x");
        // With a limit of 10 days, the file made 11 days ago is removed and the one made an hour
        // short of 10 days stays.
        File.SetCreationTime(old, DateTime.Now.AddDays(-11));
        File.SetCreationTime(edge, DateTime.Now.AddDays(-10).AddHours(1));
        FileUtils.IO.DeleteExpire(d, 10);
        Assert.False(FileUtils.IO.Exists(old));
        Assert.True(FileUtils.IO.Exists(edge));
        Assert.True(FileUtils.IO.Exists(fresh));
        Directory.Delete(d, true);
    }

    [Fact]
    public void RenameCountsUpTheCopyNumber()
    {
        string d = NewFolder();
        string f = Path.Combine(d, "foto.jpg");
        File.WriteAllText(f, "x");
        // The test writes the returned name itself, so the next call finds foto(1) taken and
        // counts up to foto(2).
        string first = FileUtils.NoOverWrite.Rename(f);
        Assert.Equal(Path.Combine(d, "foto(1).jpg"), first);
        File.WriteAllText(first, "x");
        Assert.Equal(Path.Combine(d, "foto(2).jpg"), FileUtils.NoOverWrite.Rename(f));
        // A path with no existing file comes back unchanged.
        Assert.Equal(Path.Combine(d, "pasta"), FileUtils.NoOverWrite.Rename(Path.Combine(d, "pasta")));
        Directory.Delete(d, true);
    }

    [Fact]
    public void MoveSaysFalseForAMissingFileOrATakenDestination()
    {
        string d = NewFolder();
        string a = Path.Combine(d, "a.txt"), b = Path.Combine(d, "b.txt");
        Assert.False(FileUtils.IO.Move(Path.Combine(d, "none.txt"), b));
        File.WriteAllText(a, "a");
        File.WriteAllText(b, "b");
        // A taken destination is not overwritten: b keeps its own content.
        Assert.False(FileUtils.IO.Move(a, b));
        Assert.Equal("b", File.ReadAllText(b));
        File.Delete(b);
        Assert.True(FileUtils.IO.Move(a, b));
        Assert.Equal("a", File.ReadAllText(b));
        Directory.Delete(d, true);
    }
}
