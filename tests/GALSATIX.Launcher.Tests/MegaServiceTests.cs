/*
 * Checks the shared-folder lookups against a temporary folder that MegaApiClient.GetNodesFromLink
 * reads through MEGA_PUBLIC_FOLDER: finding the newest file in a folder, reading a file as text,
 * copying it with progress, and failing on a missing path.
 */
using GALSATIX.Launcher.Lib;

namespace GALSATIX.Launcher.Tests;

public class MegaServiceTests
{
    private readonly MegaService _service = new();
    private readonly string _sharedFolder = Directory.CreateTempSubdirectory().FullName;

    public MegaServiceTests()
    {
        Directory.CreateDirectory(Path.Combine(_sharedFolder, "versions"));
        foreach (var name in new[] { "1.9.0.zip", "1.10.0.zip", "1.2.0.zip" })
        {
            File.WriteAllText(Path.Combine(_sharedFolder, "versions", name), "client " + name);
        }

        // GetNodesFromLink reads this variable each time its nodes are enumerated, so setting it
        // after the service field is built still points this test at its own folder.
        Environment.SetEnvironmentVariable("MEGA_PUBLIC_FOLDER", _sharedFolder);
    }

    [Fact]
    public async Task SharedFiles_GivesTheLatestFileItsTextAndACopy()
    {
        // Ordinal order would rank 1.9.0 first; 1.10.0 is expected, so the names compare as
        // versions.
        var latest = await _service.LatestVersionInFolder("versions/");
        Assert.Equal("versions/1.10.0.zip", latest);
        Assert.Equal("client 1.10.0.zip", await _service.GetStringAsync("/" + latest));

        var copy = Path.Combine(_sharedFolder, "copy.zip");
        var progress = new RecordingProgress();
        await _service.DownloadFileAsync(latest, copy, progress);
        Assert.Equal("client 1.10.0.zip", File.ReadAllText(copy));
        Assert.Equal(100, progress.Values[^1]);
    }

    [Fact]
    public async Task SharedFiles_MissingPathThrowsFileNotFound()
    {
        await Assert.ThrowsAsync<FileNotFoundException>(() => _service.GetStringAsync("versions/2.0.0.zip"));
    }
}
