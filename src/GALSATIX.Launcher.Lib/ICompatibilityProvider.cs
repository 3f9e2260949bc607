/*
 * Contract for a compatibility tool: whether it is on, its path, and its prefix locations.
 */
namespace GALSATIX.Launcher.Lib;

public interface ICompatibilityProvider
{
    bool IsEnabled { get; }

    string Path { get; }

    string PrefixRoot { get; }

    string PrefixSystemDrive { get; }
}
