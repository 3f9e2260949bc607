/*
 * Runs HttpPatchServerService against the local PatchServer, whose files each test resets: the
 * launcher version, the patch map read as a chain of upgrades, and a patch download with progress.
 */
using GALSATIX.Launcher.Lib;

namespace GALSATIX.Launcher.Tests;

public class PatchServerServiceTests
{
    private readonly HttpPatchServerService _service;

    public PatchServerServiceTests()
    {
        // This first use of PatchServer starts it and sets GALSATIX_PATCH_SERVER before the
        // service is built below.
        PatchServer.Files.Clear();
        PatchServer.Files["/launcher/launcher.version"] = "1.4.1\n"u8.ToArray();
        PatchServer.Files["/patches/patches.map"] = "1.0.0=1.0.1\n1.0.1=1.1.0\n"u8.ToArray();
        _service = new HttpPatchServerService();
    }

    [Fact]
    public async Task LauncherUpdate_IsAvailableOnlyToOlderLaunchers()
    {
        Assert.Equal(new VersionIdentifier(1, 4, 1), await _service.GetLatestLauncherVersion());
        Assert.True(await _service.IsLauncherUpdateAvailable(VersionIdentifier.Parse("1.4.0")));
        Assert.False(await _service.IsLauncherUpdateAvailable(VersionIdentifier.Parse("1.4.1")));
    }

    [Fact]
    public async Task ClientUpdatePath_FollowsThePatchMap()
    {
        // The synchronous GetNextClientVersionNumber is asked only after this load of the map has
        // been awaited.
        await _service.UpdateVersions();

        Assert.Equal(2, (await _service.GetVersionMap()).Patches.Count);
        Assert.True(await _service.IsClientUpdateAvailable(VersionIdentifier.Parse("1.0.0")));
        // 1.0.0 leads to 1.0.1 by the map's first line; 1.1.0 appears only as a destination, so it
        // has no next version.
        Assert.Equal(VersionIdentifier.Parse("1.0.1"), _service.GetNextClientVersionNumber(VersionIdentifier.Parse("1.0.0")));
        Assert.False(await _service.IsClientUpdateAvailable(VersionIdentifier.Parse("1.1.0")));
        Assert.Null(_service.GetNextClientVersionNumber(VersionIdentifier.Parse("1.1.0")));
    }

    [Fact]
    public async Task DownloadPatchAsync_SavesThePatchAndReportsProgressUpTo100()
    {
        // PatchServer sends a Content-Length, which percent progress needs, and 200,000 bytes
        // spans more than two 81,920-byte copy buffers.
        var patch = new byte[200_000];
        Random.Shared.NextBytes(patch);
        PatchServer.Files["/patches/1.0.1.zip"] = patch;
        var progress = new RecordingProgress();

        var file = await _service.DownloadPatchAsync(VersionIdentifier.Parse("1.0.1"), progress);

        Assert.Equal(patch, File.ReadAllBytes(file.FullName));
        Assert.Equal(100, progress.Values[^1]);
        Assert.Equal(progress.Values.Order(), progress.Values);
        file.Delete();
    }
}
