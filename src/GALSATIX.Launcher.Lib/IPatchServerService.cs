using System;
using System.IO;
using System.Threading.Tasks;

namespace GALSATIX.Launcher.Lib;

/// <summary>
/// Provides methods to interact with a patch server for managing launchers and clients.
/// </summary>
public interface IPatchServerService
{
    /// <summary>
    /// Asynchronously retrieves the latest version number for the launcher.
    /// </summary>
    /// <returns>Task containing a <see cref="VersionIdentifier"/> representing the latest launcher version.</returns>
    Task<VersionIdentifier> GetLatestLauncherVersion();

    /// <summary>
    /// Asynchronously determines whether an update is available for the client.
    /// </summary>
    /// <param name="clientVersion">The current version of the client.</param>
    /// <returns>A task that returns true if an update is available and false otherwise.</returns>
    Task<bool> IsClientUpdateAvailable(VersionIdentifier clientVersion);
    
    /// <summary>
    /// Asynchronously determines whether an update is available for the launcher.
    /// </summary>
    /// <param name="launcherVersion">The current version of the launcher.</param>
    /// <returns>A task that returns true if an update is available and false otherwise.</returns>
    Task<bool> IsLauncherUpdateAvailable(VersionIdentifier launcherVersion);

    /// <summary>
    /// Gets the next client version number available after the specified client version, if one exists.
    /// </summary>
    /// <param name="clientVersion">The current client version.</param>
    /// <returns>The next client version if it exists; otherwise, null.</returns>
    VersionIdentifier? GetNextClientVersionNumber(VersionIdentifier clientVersion);

    /// <summary>
    /// Updates any local state with the latest versions from the patch server.
    /// </summary>
    Task UpdateVersions();
    
    /// <summary>
    /// Downloads a specific patch version from the server.
    /// </summary>
    /// <param name="version">The version of the patch to download.</param>
    /// <param name="progress">An optional progress tracker for the download.</param>
    /// <returns>A task that returns the file of the downloaded patch.</returns>
    Task<FileInfo> DownloadPatchAsync(VersionIdentifier version, IProgress<double>? progress = null);

    /// <summary>
    /// Downloads the latest launcher from the server.
    /// </summary>
    /// <param name="progress">An optional progress tracker for the download.</param>
    /// <returns>A task that returns the file of the downloaded launcher.</returns>
    Task<FileInfo> DownloadLauncherAsync(IProgress<double>? progress = null);
    
    /// <summary>
    /// Gets the full version map, for ascertaining update paths.
    /// The version map describes all patches that are available from the patch server.
    /// Each patch represents an edge between version numbers.
    /// </summary>
    /// <returns></returns>
    Task<VersionMap> GetVersionMap();
}
