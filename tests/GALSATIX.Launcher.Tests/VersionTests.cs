/*
 * Checks the version-map parser and VersionIdentifier's parsing, printing and ordering.
 */
using GALSATIX.Launcher.Lib;

namespace GALSATIX.Launcher.Tests;

public class VersionTests
{
    [Fact]
    public void FromVersionMapString_ReadsOneEdgePerLineWithOneEqualsSign()
    {
        // The blank line and the line without "=" give no edge, the spaces around " 1.0.1 =
        // 1.1.0-rc+7 " are dropped, and "rc+7" splits into pre-release "rc" and build "7".
        var map = VersionMap.FromVersionMapString("1.0.0=1.0.1\n\n# no patch here\n 1.0.1 = 1.1.0-rc+7 \n");

        Assert.Equal(new[] { ("1.0.0", "1.0.1"), ("1.0.1", "1.1.0-rc+7") },
            map.Patches.Select(p => (p.SourceVersion.ToString(), p.DestinationVersion.ToString())));
        Assert.Equal(new VersionIdentifier(1, 1, 0, "rc", "7"), map.Patches[1].DestinationVersion);
    }

    [Fact]
    public void Parse_KeepsEverythingAfterTheFirstHyphenAsThePreRelease()
    {
        var version = VersionIdentifier.Parse("1.2.3-rc-1+build.5");

        Assert.Equal("rc-1", version.PreRelease);
        Assert.Equal("1.2.3-rc-1+build.5", version.ToString());
        Assert.False(VersionIdentifier.TryParse("1.2", out _));
    }

    [Theory]
    [InlineData("1.0.0-alpha", "1.0.0-beta")]
    [InlineData("1.0.0-2", "1.0.0-10")]
    [InlineData("1.0.0-99", "1.0.0-alpha")]
    [InlineData("1.0.0-alpha.2", "1.0.0-alpha.10")]
    [InlineData("1.0.0-alpha", "1.0.0-alpha.1")]
    [InlineData("1.0.0-rc", "1.0.0")]
    public void CompareTo_OrdersBySemanticVersionPrecedence(string lower, string higher)
    {
        Assert.True(VersionIdentifier.Parse(lower) < VersionIdentifier.Parse(higher));
        Assert.True(VersionIdentifier.Parse(higher) > VersionIdentifier.Parse(lower));
    }
}
