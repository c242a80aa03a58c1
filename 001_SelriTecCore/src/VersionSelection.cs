namespace SelriTec.Core;

/// <summary>
/// Version-folder naming and selection rules.
/// </summary>
public static class VersionSelection
{
    /// <summary>
    /// Returns the newest version, or null for an empty (or all-null) sequence — "no installed version" is a normal
    /// state, not an error. Uses <see cref="Version.CompareTo(Version)"/>, whose ordering is field-by-field on
    /// Major → Minor → Build → Revision with unspecified fields sorting lowest — so <c>1.2.10 &gt; 1.2.9</c>;
    /// duplicates keep the first seen.
    /// </summary>
    public static Version? Latest(IEnumerable<Version?> versions)
    {
        if (versions is null)
        {
            throw new ArgumentNullException(nameof(versions));
        }

        Version? best = null;
        foreach (Version? version in versions)
        {
            if (version is null)
            {
                continue;
            }
            if (best is null || version > best)
            {
                best = version;
            }
        }
        return best;
    }

    /// <summary>
    /// Version folder name: "major.minor", "major.minor.build" when build is specified, and additionally ".revision"
    /// when revision is specified as well — a field that is specified stays specified, it is never dropped.
    /// </summary>
    public static string ToFolderName(Version version)
    {
        if (version is null)
        {
            throw new ArgumentNullException(nameof(version));
        }
        string name = $"{version.Major}.{version.Minor}";
        if (version.Build >= 0)
        {
            name += $".{version.Build}";
        }
        if (version.Revision >= 0)
        {
            name += $".{version.Revision}";
        }
        return name;
    }

    /// <summary>
    /// Inverse of <see cref="ToFolderName"/>; null when the folder name is not a version folder.
    /// </summary>
    public static Version? TryParseFolderName(string folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
        {
            return null;
        }
        return Version.TryParse(folderName, out Version? version) ? version : null;
    }
}
