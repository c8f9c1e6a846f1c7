/*
 * Exercises the platform file system service and DirectoryWatcher against real temporary folders.
 * Each test builds its own FileSystem through NewFileSystem and checks results with plain File
 * calls. The tests cover copying with and without overwrite, creating a missing file and its
 * folders, and change notification for an edited file.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;
using Xunit;
using PlatformFileSystem = Quabevia.Licensing.Platform.FileSystem.FileSystem;

namespace Quabevia.Licensing.Tests.Platform;

public class FileSystemTests
{
    static IFileSystem NewFileSystem() =>
        new PlatformFileSystem(new RuntimeInfo(), NullLogger<PlatformFileSystem>.Instance, new PlatformPermissionService());

    [Fact]
    public void CopyKeepsAnExistingFileUnlessToldToOverwrite()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var source = Path.Combine(dir, "new.ulf");
        var target = Path.Combine(dir, "Quabevia_lic.ulf");
        File.WriteAllText(source, "new");
        File.WriteAllText(target, "old");
        var fileSystem = NewFileSystem();

        // Without overwrite the existing target is left alone, and the copy lands beside it with "
        // (1)" added before the extension.
        fileSystem.CopyFile(source, target);
        Assert.Equal("old", File.ReadAllText(target));
        Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "Quabevia_lic (1).ulf")));

        fileSystem.CopyFile(source, target, overwrite: true);
        Assert.Equal("new", File.ReadAllText(target));
    }

    [Fact]
    public void EnsureFileCreatesTheFileAndItsFoldersOnlyWhenAbsent()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "config", "services-config.json");
        var fileSystem = NewFileSystem();

        // Both the missing config folder and the file are created, with the given content.
        fileSystem.EnsureFile(path, "{}");
        Assert.Equal("{}", File.ReadAllText(path));

        File.WriteAllText(path, "{\"a\":1}");
        // An existing file keeps its content; the default text is written only when the file is
        // absent.
        fileSystem.EnsureFile(path, "{}");
        Assert.Equal("{\"a\":1}", File.ReadAllText(path));
    }

    [Fact]
    public void WatcherReportsAChangedFile()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "license.xml");
        File.WriteAllText(file, "one");
        using var updated = new ManualResetEventSlim();
        DirectoryUpdateEventArgs args = null;
        using var watcher = new DirectoryWatcher(NewFileSystem(), dir, "*.xml");
        // args is set before the event is signalled, so reading it after Wait sees the event's
        // data.
        watcher.OnDirectoryUpdate += (_, e) => { args = e; updated.Set(); };

        File.WriteAllText(file, "two");

        // Notifications arrive asynchronously, so the test waits up to 20 seconds.
        Assert.True(updated.Wait(TimeSpan.FromSeconds(20)));
        // Rewriting an existing file counts only as an update, with nothing added or deleted.
        Assert.Equal(file, Assert.Single(args.UpdateFiles).FullName);
        Assert.Empty(args.AddedFiles);
        Assert.Empty(args.DeletedFiles);
    }
}
