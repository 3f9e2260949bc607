/*
 * Holds the patch edges a server offers, each from a source version to a destination version, in
 * the order of the map text; Empty is a shared instance with no patches.
 */
namespace GALSATIX.Launcher.Lib;

public class VersionMap
{
    public IReadOnlyList<VersionMapPatch> Patches { get; init; } = Array.Empty<VersionMapPatch>();
    
    public static VersionMap Empty { get; } = new VersionMap();

    public static VersionMap FromPatches(IReadOnlyList<VersionMapPatch> patches)
    {
        return new VersionMap
        {
            Patches = patches
        };
    }

    public static VersionMap FromVersionMapString(string versionMapString)
    {
        var patches = new List<VersionMapPatch>();
        using StringReader reader = new StringReader(versionMapString);
        while (reader.ReadLine() is { } line)
        {
            var versions = line.Split('=');
            // Only lines with exactly one '=' count, so blank and other lines are skipped; '1.0.0
            // = 1.0.1' becomes an edge from 1.0.0 to 1.0.1, and a bad version on such a line
            // throws from Parse, failing the whole map.
            if (versions.Length == 2)
            {
                var patch = new VersionMapPatch
                {
                    SourceVersion = VersionIdentifier.Parse(versions[0].Trim()),
                    DestinationVersion = VersionIdentifier.Parse(versions[1].Trim())
                };

                patches.Add(patch);
            }
        }

        return new VersionMap
        {
            Patches = patches
        };
    }
}

public struct VersionMapPatch
{
    public VersionIdentifier SourceVersion { get; init; }
    
    public VersionIdentifier DestinationVersion { get; init; }
}
