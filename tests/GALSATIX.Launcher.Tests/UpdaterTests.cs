/*
 * Drives Program.UpdateLauncher against a running launcher made from a copy of /bin/sleep in a
 * fresh temporary directory, with PatchServer announcing launcher 2.0.0. One test serves a new
 * launcher zip and checks which files change and that the new launcher starts; the other serves
 * none and checks that the failed download leaves the directory as it was.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using GALSATIX.Launcher.Updater;

namespace GALSATIX.Launcher.Tests;

public class UpdaterTests
{
    // A launcher name of its own per test, short enough for the kernel's 15-character process name.
    private readonly string _launcherName = "L" + Guid.NewGuid().ToString("N")[..10];
    private readonly DirectoryInfo _launcherDir = Directory.CreateTempSubdirectory();

    public UpdaterTests()
    {
        PatchServer.Files.Clear();
        PatchServer.Files["/launcher/launcher.version"] = "2.0.0"u8.ToArray();
        PatchServer.Files["/patches/patches.map"] = "1.0.0=1.0.1"u8.ToArray();
        File.WriteAllText(Path.Combine(_launcherDir.FullName, "GALSATIX.Launcher.Updater.dll"), "old updater");
    }

    private Process StartLauncher()
    {
        var launcherPath = Path.Combine(_launcherDir.FullName, _launcherName);
        // The 60-second sleep keeps the launcher running while UpdateLauncher deals with it.
        File.Copy("/bin/sleep", launcherPath);
        return Process.Start(launcherPath, "60");
    }

    private byte[] NewLauncherZip()
    {
        using var buffer = new MemoryStream();
        // The archive is disposed before ToArray because closing it writes the zip's central
        // directory; without that the bytes would not open as a zip.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            void Add(string name, string text, int mode)
            {
                var entry = zip.CreateEntry(name);
                // The high 16 bits carry the Unix file mode: octal 100755 (33261) is a regular
                // file with execute bits, so the extracted script can run, and 100644 a plain
                // regular file.
                entry.ExternalAttributes = mode << 16;
                using var stream = entry.Open();
                stream.Write(Encoding.UTF8.GetBytes(text));
            }

            // The script leaves "<name>.started" beside itself, making the restart visible, then
            // sleeps briefly.
            Add(_launcherName, "#!/bin/sh\necho started > \"$0.started\"\nsleep 5\n", Convert.ToInt32("100755", 8));
            Add("GALSATIX.Launcher.Updater.dll", "new updater", Convert.ToInt32("100644", 8));
            Add("Resources/strings.txt", "new strings", Convert.ToInt32("100644", 8));
        }

        return buffer.ToArray();
    }

    [Fact]
    public async Task UpdateLauncher_ReplacesTheLauncherFilesAndRestartsIt()
    {
        PatchServer.Files["/launcher/2.0.0/linux.zip"] = NewLauncherZip();

        var exitCode = await Program.UpdateLauncher(StartLauncher());

        Assert.Equal((int)ExitCode.Success, exitCode);
        string InLauncherDir(string name) => Path.Combine(_launcherDir.FullName, name);
        Assert.StartsWith("#!/bin/sh", File.ReadAllText(InLauncherDir(_launcherName)));
        // The updater's own DLL is not overwritten; its new copy lands beside it with a .tmp
        // suffix.
        Assert.Equal("old updater", File.ReadAllText(InLauncherDir("GALSATIX.Launcher.Updater.dll")));
        Assert.Equal("new updater", File.ReadAllText(InLauncherDir("GALSATIX.Launcher.Updater.dll.tmp")));
        Assert.Equal("new strings", File.ReadAllText(InLauncherDir("Resources/strings.txt")));
        var started = InLauncherDir(_launcherName + ".started");
        // The new launcher may start after UpdateLauncher returns, so the marker is polled for up
        // to 50 × 100 ms = 5 s.
        for (var i = 0; i < 50 && !File.Exists(started); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(File.Exists(started), "the new launcher did not start");
    }

    [Fact]
    public async Task UpdateLauncher_LeavesTheLauncherFilesWhenTheDownloadFails()
    {
        var launcher = StartLauncher();

        var exitCode = await Program.UpdateLauncher(launcher);

        Assert.Equal((int)ExitCode.FailedDownload, exitCode);
        Assert.Equal(File.ReadAllBytes("/bin/sleep"), File.ReadAllBytes(Path.Combine(_launcherDir.FullName, _launcherName)));
        // No zip was served, so PatchServer answered 404; only the two original files remain, in
        // ordinal order "G" before "L", so nothing partial is left.
        Assert.Equal(new[] { "GALSATIX.Launcher.Updater.dll", _launcherName },
            _launcherDir.EnumerateFileSystemInfos().Select(f => f.Name).Order(StringComparer.Ordinal));
    }
}
