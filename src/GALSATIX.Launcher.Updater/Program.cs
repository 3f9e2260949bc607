/*
 * Replaces a running launcher with the newest build from the patch server, then starts it again.
 * Main reads the launcher's process id from the command line and hands that process to
 * UpdateLauncher. UpdateLauncher stops the launcher, downloads the archive, unzips it into a temp
 * folder, copies the tree over the launcher's folder, deletes the temp files and restarts the
 * launcher. Each step logs its own errors and reports failure by returning null or false, so
 * UpdateLauncher can map it to an ExitCode.
 */
using GALSATIX.Launcher.Lib;
using Serilog;
using System.Diagnostics;
using System.IO.Compression;

namespace GALSATIX.Launcher.Updater;

class Program
{
    /// <summary>
    /// Shared by DownloadLatestLauncher, which calls UpdateVersions before DownloadLauncherAsync.
    /// </summary>
    private static IPatchServerService _serverService = new HttpPatchServerService();

    /// <summary>
    /// Updates only when there is exactly one argument and it parses as an int; otherwise it just
    /// logs the start and finish lines. The result code is only logged, because Main returns Task
    /// and not an exit code.
    /// </summary>
    static async Task Main(string[] args)
    {
        // Log files roll daily, hold at most 1024 * 1024 * 1024 = 1,073,741,824 bytes each, and
        // the newest 31 are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.Console()
            .WriteTo.File("logs/updater.txt", fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31, rollingInterval: RollingInterval.Day, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        Log.Information("Project Rubi-Ka launcher update started");

        try
        {
            // For the argument "1234", the launcher is process 1234; if no such process exists,
            // GetProcessById throws and the catch below logs it.
            if (args.Length == 1 && int.TryParse(args[0], out int launcherPid))
            {
                var exitCode = await UpdateLauncher(Process.GetProcessById(launcherPid));
                Log.Information("Updating finished with exit code {Code}", exitCode);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unhandled exception while updating");
        }

        Log.Information("Project Rubi-Ka launcher update finished");
    }

    /// <summary>
    /// Each failing step returns its own ExitCode as an int. After a failed download or extraction,
    /// the old launcher is started again from its original path.
    /// </summary>
    public static async Task<int> UpdateLauncher(Process launcherProcess)
    {
        Log.Information("Getting launcher process info");
        // The module path gives both the folder to overwrite and the executable to restart.
        if (launcherProcess.MainModule == null)
        {
            Log.Error("Unable to get launcher info - MainModule was null");
            return (int) ExitCode.NullParameter;
        }

        var launcherFile = new FileInfo(launcherProcess.MainModule.FileName);
        var launcherPath = launcherFile.Directory;
        if (launcherPath == null)
        {
            Log.Error("Unable to get launcher parent directory");
            return (int) ExitCode.NullDirectory;
        }

        // Stops the launcher before any of its files are overwritten.
        if (!TryKillProcesses(launcherProcess))
        {
            return (int) ExitCode.FailedStopProcess;
        }

        var launcherArchive = await DownloadLatestLauncher();
        if (launcherArchive == null)
        {
            // The launcher was stopped above, so the old one is started again.
            Process.Start(new ProcessStartInfo { FileName = launcherFile.FullName, UseShellExecute = true });
            return (int) ExitCode.FailedDownload;
        }

        var newLauncherTempDir = ExtractLauncher(launcherArchive);
        if (newLauncherTempDir == null || !newLauncherTempDir.Exists)
        {
            Process.Start(new ProcessStartInfo { FileName = launcherFile.FullName, UseShellExecute = true });
            return (int) ExitCode.FailedExtract;
        }

        // Cleanup is reached only after every file and subfolder has been copied.
        if (!ReplaceLauncher(newLauncherTempDir, launcherPath))
        {
            return (int) ExitCode.FailedUpdate;
        }

        Cleanup(launcherArchive, newLauncherTempDir);

        Log.Information("Done! Restarting launcher");
        var newLauncher = Process.Start(new ProcessStartInfo
        {
            FileName = launcherFile.FullName,
            UseShellExecute = true
        });
        // The HasExited check, made right after the start, also catches a launcher that quits at
        // once.
        if (newLauncher == null || newLauncher.HasExited)
        {
            Log.Error("Client couldn't be started for some reason");
            return (int) ExitCode.FailedRestart;
        }

        return (int) ExitCode.Success;
    }

    /// <summary>
    /// Kills and waits for every process that shares the launcher's name. The first exception ends
    /// the loop, and the method returns false. Only after the loop does it kill the given process
    /// once more.
    /// </summary>
    private static bool TryKillProcesses(Process launcherProcess)
    {
        Log.Information("Stopping any existing launcher processes named {ProcessName}", launcherProcess.ProcessName);
        try
        {
            foreach (var process in Process.GetProcessesByName(launcherProcess.ProcessName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to stop launcher process");
            return false;
        }

        // Kill, just in case
        launcherProcess.Kill();
        launcherProcess.WaitForExit();

        return true;
    }
    /// <summary>
    /// Returning null instead of throwing lets UpdateLauncher restart the old launcher.
    /// </summary>
    private static async Task<FileInfo?> DownloadLatestLauncher()
    {
        Log.Information("Downloading new launcher");
        try
        {
            await _serverService.UpdateVersions();
            return await _serverService.DownloadLauncherAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to download latest launcher");
            return null;
        }
    }

    /// <summary>
    /// Each run unzips into a new, randomly named folder under the temp path. The using declaration
    /// closes the zip when the method returns, whether or not extraction succeeded.
    /// </summary>
    private static DirectoryInfo? ExtractLauncher(FileSystemInfo launcherArchive)
    {
        Log.Information("Extracting {Archive}", launcherArchive.FullName);
        try
        {
            using ZipArchive archive = ZipFile.OpenRead(launcherArchive.FullName);
            string targetDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(targetDirectory);
            DirectoryInfo newLauncherTempDir = new(targetDirectory);

            archive.ExtractToDirectory(targetDirectory);
            return newLauncherTempDir;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to extract archive");
            return null;
        }
    }

    /// <summary>
    /// The list is built once, so the logged count matches the loop. Copies overwrite existing
    /// files, and the first failure returns false with the earlier copies left in place.
    /// </summary>
    private static bool CopyFiles(IEnumerable<FileInfo> files, DirectoryInfo targetDirectory)
    {
        var directoryName = targetDirectory.FullName;
        var filesToCopy = files.ToList();

        Log.Information("Copying {Count} files to {Path}", filesToCopy.Count, directoryName);

        foreach (var file in filesToCopy)
        {
            try
            {
                var fileName = file.Name;
                // For example, "GALSATIX.Launcher.Updater.dll" is written as
                // "GALSATIX.Launcher.Updater.dll.tmp".
                if (fileName.Contains("GALSATIX.Launcher.Updater"))
                {
                    fileName += ".tmp";
                    Log.Information("Temporarily renaming updater to " + fileName);
                }
                var destinationFilePath = Path.Combine(directoryName, fileName);
                Log.Information("Copying {File} to {Destination}", file.FullName, destinationFilePath);
                file.CopyTo(destinationFilePath, overwrite: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to copy {File} to {Path}", file.FullName, directoryName);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Copies this folder's files first, then recurses into each subfolder, creating it under the
    /// matching target path. For example, temp/x/a.dll ends up at launcherDir/x/a.dll. A failure at
    /// any depth returns false all the way up.
    /// </summary>
    private static bool ReplaceLauncher(DirectoryInfo newLauncherTempDir, DirectoryInfo launcherDir)
    {
        Log.Information("Copying files from {TempDir} to {LauncherDir}", newLauncherTempDir.FullName, launcherDir.FullName);
        try
        {
            var files = newLauncherTempDir.EnumerateFiles();
            var directories = newLauncherTempDir.EnumerateDirectories();
            if (!CopyFiles(files, launcherDir))
            {
                return false;
            }

            foreach (var directory in directories)
            {
                var destinationDirectoryPath = Path.Combine(launcherDir.FullName, directory.Name);
                Directory.CreateDirectory(destinationDirectoryPath);
                if (!ReplaceLauncher(directory, new DirectoryInfo(destinationDirectoryPath)))
                {
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to copy files");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Errors are only logged. If deleting the archive throws, the temp folder is not deleted
    /// either.
    /// </summary>
    private static void Cleanup(FileInfo launcherArchive, DirectoryInfo newLauncherTempDir)
    {
        Log.Information("Cleaning up {TempFile} and {TempDir}", launcherArchive.Name, newLauncherTempDir.Name);
        try
        {
            launcherArchive.Delete();
            newLauncherTempDir.Delete(recursive: true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to clean up temporary files");
        }
    }
}
