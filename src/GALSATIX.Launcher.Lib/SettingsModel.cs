/*
 * Saved user settings: a required client path, plus optional compatibility tool and DirectX layer
 * choices.
 */
namespace GALSATIX.Launcher.Lib;

public class SettingsModel
{
    public required string ClientPath { get; set; }
    public bool CompatibilityToolEnabled { get; set; }
    public string? CompatibilityToolPath { get; set; }
    public string? CompatibilityToolPrefix { get; set; }
    public string? DirectXLayer { get; set; }
}
