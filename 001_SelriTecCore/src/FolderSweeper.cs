namespace SelriTec.Core;

/// <summary>
/// Cleans up a Versions/ parent folder after a successful update: removes every versioned
/// folder except the one to keep, plus any leftover <c>.staging-*</c> and <c>.trash-*</c>
/// directories. Best-effort - folders that can't be deleted are reported back, never thrown.
/// </summary>
public static class FolderSweeper {
    public const string StagingPrefix = ".staging-";
    public const string TrashPrefix = ".trash-";

    public static IReadOnlyList<string> Sweep(string componentDir, Version keepVersion) {
        if (string.IsNullOrWhiteSpace(componentDir))
            throw new ArgumentException("Component dir must not be empty.", nameof(componentDir));
        if (keepVersion is null) throw new ArgumentNullException(nameof(keepVersion));
        if (!Directory.Exists(componentDir)) return Array.Empty<string>();

        var failed = new List<string>();
        foreach (var dir in Directory.GetDirectories(componentDir)) {
            var name = Path.GetFileName(dir);
            var version = VersionSelection.TryParseFolderName(name);
            if (Equals(version, keepVersion)) continue;
            if (version is null && !IsAuxiliary(name)) continue;

            try { Directory.Delete(dir, recursive: true); }
            catch { failed.Add(dir); }
        }
        return failed;
    }

    public static bool IsAuxiliary(string dirName)
        => dirName.StartsWith(StagingPrefix, StringComparison.Ordinal)
        || dirName.StartsWith(TrashPrefix, StringComparison.Ordinal);
}
