namespace GALSATIX.Launcher.Updater;

/// <summary>
/// Result of Program.UpdateLauncher, one value per step that can fail.
/// </summary>
public enum ExitCode
{
    Success = 0,
    NullParameter,
    NullDirectory,
    FailedStopProcess,
    FailedDownload,
    FailedExtract,
    FailedUpdate,
    FailedRestart
}
