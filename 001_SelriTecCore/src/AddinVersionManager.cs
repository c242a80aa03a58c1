namespace SelriTec.Core;

public class AddinVersionManager {

    private readonly DefaultValues _defaultValues;
    private readonly string _assemblyRegexPattern;

    public AddinVersionManager(DefaultValues defaultValues) {
        _defaultValues = defaultValues ?? throw new ArgumentNullException(nameof(defaultValues));

        // Built from DefaultValues so a rename of SELRITEC_DIR_NAME /
        // SELRITEC_BOOT_DIR_NAME / SELRITEC_BOOT_DLL_NAME_WITH_EXT doesn't silently break
        // .addin parsing. Names are escaped because '.' is a regex metachar.
        var directoryPrefix = $"<Assembly>{_defaultValues.SELRITEC_DIR_NAME}/{_defaultValues.SELRITEC_BOOT_DIR_NAME}/";
        var dllSuffix = "/" + _defaultValues.SELRITEC_BOOT_DLL_NAME_WITH_EXT + "</Assembly>";
        _assemblyRegexPattern =
            $"({System.Text.RegularExpressions.Regex.Escape(directoryPrefix)})" +
            @"(.*?)" +
            $"({System.Text.RegularExpressions.Regex.Escape(dllSuffix)})";
    }

    ///<summary>
    ///Reads the version-folder suffix ("1.2.3" out of ".../1.2.3/SelriTec.Boot.dll") from
    ///the .addin at <paramref name="filePath"/>. Null when the file is missing or no
    ///matching &lt;Assembly&gt; line exists.
    ///</summary>
    public string? ReadVersionString(string filePath) {
        if (!File.Exists(filePath))
            return null;
        try {
            var content = File.ReadAllText(filePath);
            var match = System.Text.RegularExpressions.Regex.Match(
                content,
                _assemblyRegexPattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[2].Value : null;
        }
        catch {
            return null;
        }
    }

    ///<summary>
    ///Same as <see cref="ReadVersionString"/> but parses the result into a System.Version.
    ///Null when missing or non-numeric.
    ///</summary>
    public Version? ReadVersion(string filePath) {
        var versionString = ReadVersionString(filePath);
        if (string.IsNullOrEmpty(versionString))
            return null;
        return Version.TryParse(versionString, out var version) ? version : null;
    }

    ///<summary>
    ///Rewrites the &lt;Assembly&gt; line in <paramref name="filePath"/> to point at
    ///<paramref name="newVersion"/>, preserving everything else. Formats the version via
    ///<see cref="VersionSelection.ToFolderName"/> so it always matches a real version folder
    ///name.
    ///</summary>
    public bool UpdateVersion(string filePath, Version? newVersion) {
        if (!File.Exists(filePath))
            return false;
        if (newVersion is null)
            return false;
        try {
            var content = File.ReadAllText(filePath);
            if (!System.Text.RegularExpressions.Regex.Match(content, _assemblyRegexPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                return false;

            var updatedContent = System.Text.RegularExpressions.Regex.Replace(
                content,
                _assemblyRegexPattern,
                "${1}" + VersionSelection.ToFolderName(newVersion) + "${3}",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            File.WriteAllText(filePath, updatedContent);
            return true;
        }
        catch {
            return false;
        }
    }
}
