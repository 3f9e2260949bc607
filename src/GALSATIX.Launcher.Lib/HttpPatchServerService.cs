/*
 * Talks to an HTTP patch server: it fetches the launcher version file and the patch map, caches
 * both in the instance, and downloads patch and launcher archives to temporary files.
 * UpdateVersions refreshes both caches. IsClientUpdateAvailable and GetNextClientVersionNumber
 * read only the cached map, which stays empty until a refresh succeeds. DownloadLauncherAsync
 * builds its path from the cached launcher version. Network methods log failures and rethrow them,
 * except UpdateVersions, which only logs.
 */
namespace GALSATIX.Launcher.Lib;

public class HttpPatchServerService : IPatchServerService
{
    /// <summary>
    /// The GALSATIX_PATCH_SERVER environment variable replaces the default, and request paths, each
    /// starting with '/', are appended to it as is.
    /// </summary>
    private readonly string PatchServerUrl = Environment.GetEnvironmentVariable("GALSATIX_PATCH_SERVER") ?? "https://patches.skyhold.example";
    private const string LauncherVersionPath = "/launcher/launcher.version";
    private const string PatchMapPath = "/patches/patches.map";

    private VersionIdentifier _remoteLauncherVersion;

    private VersionMap _versionMap = VersionMap.Empty;

    private readonly HttpClient _httpClient = new HttpClient();

    /// <exception cref="IOException"></exception>
    /// <exception cref="Exception"></exception>
    public async Task<VersionIdentifier> GetLatestLauncherVersion()
    {
        try
        {
            var launcherVersionUrl = $"{PatchServerUrl}{LauncherVersionPath}";
            var remoteLauncherVersion = await _httpClient.GetStringAsync(launcherVersionUrl);
            if (string.IsNullOrWhiteSpace(remoteLauncherVersion))
            {
                throw new InvalidDataException("Remote launcher version was null, empty, or whitespace.");
            }

            // Parse trims the body, so a trailing newline is accepted; the cached value feeds
            // GetLatestLauncherFilePath.
            _remoteLauncherVersion = VersionIdentifier.Parse(remoteLauncherVersion);
            
            return _remoteLauncherVersion;
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Failed to get remote launcher version, using 0.0.0");
            throw;
        }
    }

    public async Task<bool> IsClientUpdateAvailable(VersionIdentifier clientVersion)
    {
        // True when some cached patch starts at clientVersion; == also compares build metadata,
        // and a map that was never refreshed gives false.
        return _versionMap.Patches.Any(p => p.SourceVersion == clientVersion);
    }

    /// <summary>
    /// Checks if the current launcher is on the latest version from the patch server
    /// </summary>
    /// <returns></returns>
    public async Task<bool> IsLauncherUpdateAvailable(VersionIdentifier launcherVersion)
    {
        var remoteLauncherVersion = await GetLatestLauncherVersion();
        // Semver precedence: 1.4.1-rc.1 against a remote 1.4.1 gives true, while 1.4.1+a against
        // 1.4.1+b gives false since build metadata is ignored.
        return launcherVersion < remoteLauncherVersion;
    }

    /// <summary>
    /// Follows one edge of the cached map: with the line '1.0.0=1.0.1' and client 1.0.0 the result
    /// is 1.0.1, and calling again with each result walks the update path.
    /// </summary>
    public VersionIdentifier? GetNextClientVersionNumber(VersionIdentifier clientVersion)
    {
        // SingleOrDefault throws InvalidOperationException if two patches share a source version;
        // with no match it returns null.
        var patch = _versionMap.Patches.Cast<VersionMapPatch?>().SingleOrDefault(p => p!.Value.SourceVersion == clientVersion);
        return patch?.DestinationVersion;
    }

    public async Task UpdateVersions()
    {
        try
        {
            // If the map fetch throws, the launcher version is not requested and both caches keep
            // their old values; if only the second call fails, the new map is kept.
            _versionMap = await GetVersionMap();
            _remoteLauncherVersion = await GetLatestLauncherVersion();
            
            Serilog.Log.Information($"Updated remote versions - " +
                                    $"launcher: {_remoteLauncherVersion}, " +
                                    $"client: {_versionMap.Patches.LastOrDefault().DestinationVersion}");
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to load latest versions from the Skyhold server");
        }
    }
    
    /// <exception cref="Exception"></exception>
    /// <exception cref="TaskCanceledException"></exception>
    public async Task<FileInfo> DownloadPatchAsync(VersionIdentifier version, IProgress<double>? progress = null)
    {
        try
        {
            // For version 1.2.3 this requests {server}/patches/1.2.3.zip; any pre-release or build
            // suffix from ToString becomes part of the name.
            var url = $"{PatchServerUrl}/patches/{version}.zip";
            // GetTempFileName creates an empty, uniquely named file; it is removed here and
            // recreated by the FileStream below.
            var tempFilePath = Path.GetTempFileName();
            File.Delete(tempFilePath);
            
            // Disposed on return, so the file is closed before the caller uses the returned
            // FileInfo.
            await using var stream = new FileStream(tempFilePath, FileMode.Create);
            await _httpClient.DownloadAsync(url, stream, progress);
            return new FileInfo(tempFilePath);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to download patch");
            throw;
        }
    }

    /// <exception cref="Exception"></exception>
    public async Task<FileInfo> DownloadLauncherAsync(IProgress<double>? progress = null)
    {
        try
        {
            // Needs the launcher version cached by an earlier GetLatestLauncherVersion,
            // UpdateVersions or IsLauncherUpdateAvailable call.
            var launcherPath = await GetLatestLauncherFilePath();

            var url = PatchServerUrl + launcherPath;
            var tempFilePath = Path.GetTempFileName();
            File.Delete(tempFilePath);

            await using var stream = new FileStream(tempFilePath, FileMode.Create);
            await _httpClient.DownloadAsync(url, stream, progress);
            return new FileInfo(tempFilePath);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to download latest launcher");
            throw;
        }
    }
    
    /// <exception cref="Exception"></exception>
    public async Task<VersionMap> GetVersionMap()
    {
        try
        {
            var remoteUrl = $"{PatchServerUrl}{PatchMapPath}";
            var patchmapString = await _httpClient.GetStringAsync(remoteUrl);
            return VersionMap.FromVersionMapString(patchmapString);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Failed to get latest patch map");
            throw;
        }
    }

    /// <summary>
    /// Gets the latest launcher file path
    /// Ex: /launcher/1.4.1/win.zip
    /// </summary>
    /// <returns></returns>
    private async Task<string> GetLatestLauncherFilePath()
    {
        var launcherVersion = _remoteLauncherVersion;
        // Throws on platforms other than Windows, Linux or macOS; DownloadLauncherAsync logs that
        // and rethrows it.
        var operatingSystem = GetPlatformName();
        
        // With cached version 1.4.1 on Linux this gives /launcher/1.4.1/linux.zip.
        var filePart = $"/launcher/{launcherVersion}/{operatingSystem}.zip";

        return filePart;
    }
    
    /// <exception cref="InvalidOperationException"></exception>
    private string GetPlatformName()
    {
        string operatingSystem;
        if (OperatingSystem.IsWindows())
        {
            operatingSystem = "win";
        }
        else if (OperatingSystem.IsLinux())
        {
            operatingSystem = "linux";
        }
        else if (OperatingSystem.IsMacOS())
        {
            operatingSystem = "mac";
        }
        else
        {
            throw new InvalidOperationException("Unsupported platform");
        }

        return operatingSystem;
    }
}
