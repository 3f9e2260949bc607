/*
 * A semantic version value: parsing from text, formatting back, precedence comparison and
 * equality. The constructor goes through the validating setters, so negative numbers or bad
 * pre-release and build text throw ArgumentOutOfRangeException. Equality and hashing include build
 * metadata while CompareTo ignores it, so 1.0.0+a and 1.0.0+b compare as 0 yet are not ==. A
 * default value has zero parts and no suffixes and prints as 0.0.0.
 */
using System.Numerics;
using System.Text;

namespace GALSATIX.Launcher.Lib;

/// <summary>
/// Implements Semantic Versioning 2.0
/// https://semver.org/
/// </summary>
public struct VersionIdentifier : IEquatable<VersionIdentifier>, IComparable<VersionIdentifier>
{
    public VersionIdentifier(int major, int minor, int patch, string? preRelease = default, string? build = default)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        PreRelease = preRelease;
        Build = build;
    }

    private int _major;

    public int Major
    {
        get => _major;
        set
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Major version must not be negative.");
            }

            _major = value;
        }
    }

    private int _minor;

    public int Minor
    {
        get => _minor;
        set
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Minor version must not be negative.");
            }

            _minor = value;
        }
    }

    private int _patch;

    public int Patch
    {
        get => _patch;
        set
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Patch version must not be negative.");
            }

            _patch = value;
        }
    }

    private string? _preRelease = null;

    /// <summary>
    /// Dot-separated identifiers of ASCII alphanumerics and hyphens only
    /// Can't be empty if not null, nor can any identifier
    /// </summary>
    public string? PreRelease
    {
        get => _preRelease;
        set
        {
            if (value is null)
            {
                _preRelease = null;
            }
            else if (value.Split('.').Contains(string.Empty))
            {
                // An empty string or identifier is rejected, while null means no pre-release.
                throw new ArgumentOutOfRangeException(nameof(value), value, "Pre-release identifiers must not be empty.");
            }
            else if (!value.All(c => c == '.' || c == '-' || char.IsAsciiLetterOrDigit(c)))
            {
                // Checked after the empty test, so 'rc..1' reports the empty-identifier error, not
                // this one.
                throw new ArgumentOutOfRangeException(nameof(value), value, "Pre-release identifiers must comprise only ASCII alphanumerics and hyphens");
            }
            else
            {
                _preRelease = value;
            }
        }
    }

    private string? _build = null;

    /// <summary>
    /// ASCII alphanumerics, hyphens, and dots only
    /// </summary>
    public string? Build
    {
        get => _build;
        set
        {
            if (value is null)
            {
                _build = null;
            }
            else if (!value.All(c => c == '.' || c == '-' || char.IsAsciiLetterOrDigit(c)))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Build metadata must comprise only ASCII alphanumerics, hyphens, and dots.");
            }
            else if (value.Contains("..") || value.EndsWith('.'))
            {
                // 'a..b' or 'a.' holds an empty identifier; the dots themselves passed the
                // character check above.
                throw new ArgumentOutOfRangeException(nameof(value), value, "Build metadata identifiers must not be empty.");
            }
            else
            {
                _build = value;
            }
        }
    }

    /// <summary>
    /// The setters reject whitespace, so these are true exactly when the text is non-empty;
    /// ToString uses them to decide on the '-' and '+' suffixes.
    /// </summary>
    public bool HasBuildIdentifier => !string.IsNullOrWhiteSpace(Build);
    public bool IsPreRelease => !string.IsNullOrWhiteSpace(PreRelease);
    public string VersionCore => $"{Major}.{Minor}.{Patch}";

    public static VersionIdentifier Parse(string s)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(s);
        
        string? buildMetadata = null;

        // '1.2.3-rc.1+build.5' splits on '+' into '1.2.3-rc.1' and 'build.5', then on the first
        // '-' into '1.2.3' and 'rc.1', giving 1, 2 and 3. Fewer than three core numbers throws
        // IndexOutOfRangeException, non-numeric ones throw FormatException from int.Parse, and
        // suffix errors come from the constructor.
        var splitOnPlus = s.Trim().Split('+');
        // Two or more '+' signs are rejected before any other part is checked.
        if (splitOnPlus.Length > 2)
        {
            throw new FormatException("Invalid version string: " + s);
        }

        if (splitOnPlus.Length == 2)
        {
            buildMetadata = splitOnPlus[1];
        }

        string? preRelease = default;

        // Only the first hyphen ends the version core; "1.2.3-rc-1" has the pre-release "rc-1".
        var splitOnHyphen = splitOnPlus[0].Split('-', 2);
        if (splitOnHyphen.Length >= 2)
        {
            preRelease = splitOnHyphen[1];
        }

        var splitForMajorMinorPatch = splitOnHyphen[0].Split('.');
        var major = int.Parse(splitForMajorMinorPatch[0]);
        var minor = int.Parse(splitForMajorMinorPatch[1]);
        var patch = int.Parse(splitForMajorMinorPatch[2]);

        return new VersionIdentifier(major, minor, patch, preRelease, buildMetadata);
    }

    /// <summary>
    /// Turns any exception from Parse, including argument, format, index and range errors, into
    /// false with version set to null.
    /// </summary>
    public static bool TryParse(string semanticVersionString, out VersionIdentifier? version)
    {
        try
        {
            version = Parse(semanticVersionString);
            return true;
        }
        catch (Exception)
        {
            version = null;
            return false;
        }
    }

    public override string ToString()
    {
        // For 1.2.3 with PreRelease 'rc.1' and Build 'b5' this gives '1.2.3-rc.1+b5'.
        var sb = new StringBuilder();

        sb.Append(VersionCore);

        if (IsPreRelease)
        {
            sb.Append($"-{PreRelease}");
        }

        if (HasBuildIdentifier)
        {
            sb.Append($"+{Build}");
        }

        return sb.ToString();
    }

    public int CompareTo(VersionIdentifier other)
    {
        // The numbers decide first, in Major, Minor, Patch order; suffixes matter only when all
        // three tie.
        var compareValue = Major.CompareTo(other.Major);
        if (compareValue != 0)
        {
            return compareValue;
        }

        compareValue = Minor.CompareTo(other.Minor);
        if (compareValue != 0)
        {
            return compareValue;
        }

        compareValue = Patch.CompareTo(other.Patch);
        if (compareValue != 0)
        {
            return compareValue;
        }

        // "When Major, Minor, and Patch are equal, a pre-release version has lower precedence than a normal version"
        // Therefore, a non-prerelease must be greater than a prerelease.
        if (IsPreRelease && !other.IsPreRelease)
        {
            return -1;
        }

        if (other.IsPreRelease && !IsPreRelease)
        {
            return 1;
        }

        // "Build metadata does not figure into precedence"

        if (PreRelease != other.PreRelease)
        {
            // Dot-separated identifiers compare from left to right: digits only compare by their
            // number and sort before alphanumerics, which compare in ASCII order; when all shared
            // identifiers are equal, the shorter pre-release sorts first.
            var identifiers = PreRelease!.Split('.');
            // Both sides are pre-releases here: the mixed cases returned above, and when neither
            // is one both values are null and equal, which takes the else branch.
            var otherIdentifiers = other.PreRelease!.Split('.');
            for (var i = 0; i < Math.Min(identifiers.Length, otherIdentifiers.Length); i++)
            {
                var isNumeric = identifiers[i].All(char.IsAsciiDigit);
                var otherIsNumeric = otherIdentifiers[i].All(char.IsAsciiDigit);
                // 'rc.2' against 'rc.10' compares 2 with 10 as numbers, giving -1; '1' against
                // 'alpha' gives -1 because numeric identifiers sort first; BigInteger accepts
                // digit runs of any length.
                compareValue = isNumeric && otherIsNumeric
                    ? BigInteger.Parse(identifiers[i]).CompareTo(BigInteger.Parse(otherIdentifiers[i]))
                    : isNumeric != otherIsNumeric ? (isNumeric ? -1 : 1) : string.CompareOrdinal(identifiers[i], otherIdentifiers[i]);
                if (compareValue != 0)
                {
                    return compareValue;
                }
            }

            // 'alpha' against 'alpha.1': the one shared identifier ties, then 1 identifier against
            // 2 gives -1.
            return identifiers.Length.CompareTo(otherIdentifiers.Length);
        }
        else
        {
            // Same pre-release text, or neither has one: equal precedence, whatever Build holds.
            return 0;
        }
    }

    /// <summary>
    /// Unlike CompareTo, this compares Build too; the hash below uses the same five fields, keeping
    /// the two consistent.
    /// </summary>
    public bool Equals(VersionIdentifier other)
    {
        return Major == other.Major &&
            Minor == other.Minor &&
            Patch == other.Patch &&
            PreRelease == other.PreRelease &&
            Build == other.Build;
    }

    public override bool Equals(object? obj)
    {
        if (obj is VersionIdentifier identifier)
        {
            return Equals(identifier);
        }

        return false;
    }

    public override int GetHashCode() => HashCode.Combine(_major, _minor, _patch, _preRelease, _build);

    public static bool operator == (VersionIdentifier left, VersionIdentifier right) => left.Equals(right);
    public static bool operator != (VersionIdentifier left, VersionIdentifier right) => !left.Equals(right);

    /// <summary>
    /// These follow CompareTo, not Equals: for 1.0.0+a and 1.0.0+b both &lt;= and &gt;= are true
    /// while == is false.
    /// </summary>
    public static bool operator > (VersionIdentifier left, VersionIdentifier right) => left.CompareTo(right) > 0;
    public static bool operator < (VersionIdentifier left, VersionIdentifier right) => left.CompareTo(right) < 0;
    public static bool operator <= (VersionIdentifier left, VersionIdentifier right) => left.CompareTo(right) <= 0;
    public static bool operator >= (VersionIdentifier left, VersionIdentifier right) => left.CompareTo(right) >= 0;
}
