/*
 * Updates the App and Boot panel components in place. Each Update method picks one catalog entry,
 * looks up the zip for the given year and compares it with the highest version folder on disk.
 * When the entry is newer, it downloads into a .staging- folder, moves any existing target folder
 * to a .trash- folder and renames staging into the version folder. Boot also rewrites the .addin
 * and rolls back if that fails. A successful run ends with a sweep whose undeletable folders are
 * returned with the result.
 */
namespace SelriTec.Core;

/// <summary>
/// Result of a physical panel update: the tri-state outcome plus the folders the
/// post-update sweep could not remove.
/// </summary>
public sealed class PanelUpdateOutcome
{
    public PanelUpdateResult Result { get; }
    /// <summary>
    /// Empty on every path except Updated, where it holds what the sweep could not delete.
    /// </summary>
    public IReadOnlyList<string> SweepFailures { get; }

    public PanelUpdateOutcome(PanelUpdateResult result, IReadOnlyList<string> sweepFailures)
    {
        Result = result;
        SweepFailures = sweepFailures;
    }
}

public sealed class PanelSelfUpdater
{
    /// <summary>
    /// Only used by ReplaceAsync to fetch and unpack the zip into the staging folder.
    /// </summary>
    private readonly IFileDownloader _downloader;

    public PanelSelfUpdater(IFileDownloader downloader)
    {
        _downloader = downloader ?? throw new ArgumentNullException(nameof(downloader));
    }

    /// <summary>
    /// Picks the highest version of SelriTec.App in the catalog, no-ops if already installed
    /// (an equal version counts), else stages, swaps into place and sweeps.
    /// </summary>
    public async Task<PanelUpdateOutcome> UpdateAppAsync(
        IReadOnlyList<SelriTecAppVersionRepo> versions,
        int revitYear,
        string appVersionsDir,
        Action<string>? onWarning = null,
        CancellationToken cancellationToken = default)
    {
        if (versions is null) throw new ArgumentNullException(nameof(versions));

        var latest = PickLatest(versions, v => v.Version, "App", onWarning);
        // An empty catalog, entries with no usable version, or a chosen entry with no URI map all
        // come back as DownloadFailed, not as a separate state.
        if (latest?.Version is null || latest.PluginUrisByRevitVersions is null)
            return new PanelUpdateOutcome(PanelUpdateResult.DownloadFailed, Array.Empty<string>());
        // A missing year key or a null zip URI for that year means the catalog has no build for
        // this host year.
        if (!latest.PluginUrisByRevitVersions.TryGetValue(revitYear, out var uris) || uris?.ZipArchiveUri is null)
            return new PanelUpdateOutcome(PanelUpdateResult.NoBuildForThisYear, Array.Empty<string>());

        var current = CurrentVersion(appVersionsDir);
        // An equal version returns UpToDate, and so does a catalog version lower than the one
        // installed, so a downgrade never happens.
        if (current is not null && latest.Version <= current)
            return new PanelUpdateOutcome(PanelUpdateResult.UpToDate, Array.Empty<string>());

        var replace = await ReplaceAsync(uris.ZipArchiveUri, appVersionsDir, latest.Version, cancellationToken).ConfigureAwait(false);
        if (!replace.Success)
            return new PanelUpdateOutcome(PanelUpdateResult.DownloadFailed, Array.Empty<string>());

        // The sweep keeps only the new version folder, and its failures are reported without
        // undoing the update.
        return new PanelUpdateOutcome(PanelUpdateResult.Updated, SweepSafely(appVersionsDir, latest.Version));
    }

    /// <summary>
    /// Same highest-wins pick for SelriTec.Boot, then the atomic folder swap, then the .addin
    /// at <paramref name="addinPath"/> is pointed at the new version. If that rewrite fails,
    /// the new folder is removed and the old one restored, and the result is a retryable
    /// <see cref="PanelUpdateResult.DownloadFailed"/>.
    /// </summary>
    public async Task<PanelUpdateOutcome> UpdateBootAsync(
        IReadOnlyList<SelriTecBootVersionRepo> versions,
        int revitYear,
        string bootVersionsDir,
        string addinPath,
        DefaultValues names,
        Action<string>? onWarning = null,
        CancellationToken cancellationToken = default)
    {
        if (versions is null) throw new ArgumentNullException(nameof(versions));
        if (names is null) throw new ArgumentNullException(nameof(names));

        var latest = PickLatest(versions, v => v.Version, "Boot", onWarning);
        if (latest?.Version is null || latest.PluginUrisByRevitVersions is null)
            return new PanelUpdateOutcome(PanelUpdateResult.DownloadFailed, Array.Empty<string>());
        if (!latest.PluginUrisByRevitVersions.TryGetValue(revitYear, out var uris) || uris?.ZipArchiveUri is null)
            return new PanelUpdateOutcome(PanelUpdateResult.NoBuildForThisYear, Array.Empty<string>());

        var current = CurrentVersion(bootVersionsDir);
        if (current is not null && latest.Version <= current)
            return new PanelUpdateOutcome(PanelUpdateResult.UpToDate, Array.Empty<string>());

        var replace = await ReplaceAsync(uris.ZipArchiveUri, bootVersionsDir, latest.Version, cancellationToken).ConfigureAwait(false);
        if (!replace.Success)
            return new PanelUpdateOutcome(PanelUpdateResult.DownloadFailed, Array.Empty<string>());

        // Runs only after the folder swap succeeded. A fresh AddinVersionManager built from names
        // supplies the same Assembly-line pattern that is used to read the version.
        if (!new AddinVersionManager(names).UpdateVersion(addinPath, latest.Version))
        {
            // Deletes the new version folder first. The old folder is moved back only if that
            // delete actually emptied the target path.
            BestEffortDelete(replace.NewDir);
            if (replace.TrashDir is not null && !Directory.Exists(replace.TargetDir))
                BestEffortMove(replace.TrashDir, replace.TargetDir);
            return new PanelUpdateOutcome(PanelUpdateResult.DownloadFailed, Array.Empty<string>());
        }

        return new PanelUpdateOutcome(PanelUpdateResult.Updated, SweepSafely(bootVersionsDir, latest.Version));
    }

    private static TVersion? PickLatest<TVersion>(
        IReadOnlyList<TVersion> versions,
        Func<TVersion, Version?> versionOf,
        string componentName,
        Action<string>? onWarning) where TVersion : class
    {
        // Null entries are dropped before counting. For example, three entries with one null give
        // a count of 2, so the warning says "App lists 2 catalog versions".
        var candidates = versions.Where(v => v is not null).ToList();
        if (candidates.Count > 1)
            onWarning?.Invoke($"{componentName} lists {candidates.Count} catalog versions; using the newest.");

        // OfType drops null versions, so entries without a Version can't be chosen.
        var newest = VersionSelection.Latest(candidates.Select(versionOf).OfType<Version>());
        // Version equality compares values, and FirstOrDefault makes the earliest listed entry win
        // when two entries share the newest version.
        return newest is null ? null : candidates.FirstOrDefault(v => versionOf(v) == newest);
    }

    /// <summary>
    /// Parses each subfolder name as a version and ignores names that don't parse, such as the
    /// staging and trash folders. It returns null when the folder is missing.
    /// </summary>
    private static Version? CurrentVersion(string versionsDir)
    {
        if (!Directory.Exists(versionsDir)) return null;
        var parsed = new List<Version>();
        foreach (var dir in Directory.GetDirectories(versionsDir))
        {
            var version = VersionSelection.TryParseFolderName(Path.GetFileName(dir));
            if (version is not null) parsed.Add(version);
        }
        return VersionSelection.Latest(parsed);
    }

    private sealed class ReplaceOutcome
    {
        public bool Success { get; }
        /// <summary>
        /// All shown constructions pass the same path for NewDir and TargetDir.
        /// </summary>
        public string NewDir { get; }
        public string TargetDir { get; }
        /// <summary>The displaced old folder (<c>.trash-&lt;guid&gt;</c>) when one existed, else null.</summary>
        public string? TrashDir { get; }

        public ReplaceOutcome(bool success, string newDir, string targetDir, string? trashDir)
        {
            Success = success;
            NewDir = newDir;
            TargetDir = targetDir;
            TrashDir = trashDir;
        }
    }

    private async Task<ReplaceOutcome> ReplaceAsync(Uri uri, string versionsDir, Version newVersion, CancellationToken cancellationToken)
    {
        // Each call gets fresh staging and trash names built from a GUID in "N" format. Their
        // prefixes are the ones FolderSweeper.IsAuxiliary matches, so leftovers are removed by a
        // later sweep.
        var targetDir = Path.Combine(versionsDir, VersionSelection.ToFolderName(newVersion));
        var stagingDir = Path.Combine(versionsDir, FolderSweeper.StagingPrefix + Guid.NewGuid().ToString("N"));
        var trashDir = Path.Combine(versionsDir, FolderSweeper.TrashPrefix + Guid.NewGuid().ToString("N"));

        // A failed download removes the partial staging folder and reports no trash folder, so
        // callers have nothing to restore.
        if (!await _downloader.DownloadAndExtractZipAsync(uri, stagingDir, true, cancellationToken).ConfigureAwait(false))
        {
            BestEffortDelete(stagingDir);
            return new ReplaceOutcome(false, targetDir, targetDir, null);
        }

        // An existing folder for the target version is moved aside, not deleted, so it can be put
        // back if a later step fails.
        var targetExisted = Directory.Exists(targetDir);
        try
        {
            if (targetExisted)
                Directory.Move(targetDir, trashDir);

            // Directory.Move needs the destination's parent to exist, so the versions folder is
            // created if it is missing.
            Directory.CreateDirectory(versionsDir);
            Directory.Move(stagingDir, targetDir);
        }
        catch
        {
            // A busy staging dir or a swap race: nothing was deleted. Put the original back
            // so the current panel keeps working until the next try succeeds.
            BestEffortDelete(stagingDir);
            // The original is restored only if it was moved away, the target slot is still empty
            // and the trash folder exists, so a present target is never overwritten.
            if (targetExisted && !Directory.Exists(targetDir) && Directory.Exists(trashDir))
                BestEffortMove(trashDir, targetDir);
            return new ReplaceOutcome(false, targetDir, targetDir, null);
        }

        // The trash folder is left on disk here, so UpdateBootAsync can restore it. A successful
        // run deletes it later during the sweep.
        return new ReplaceOutcome(true, targetDir, targetDir, targetExisted ? trashDir : null);
    }

    /// <summary>
    /// Sweep is post-commit cleanup: a failure there must not abort a swap that already
    /// succeeded, so the whole folder is reported as not cleaned instead.
    /// </summary>
    private static IReadOnlyList<string> SweepSafely(string versionsDir, Version keep)
    {
        // Sweep throws on a blank directory argument, and any exception is turned into a single
        // failure entry naming the whole versions folder.
        try { return FolderSweeper.Sweep(versionsDir, keep); }
        catch { return new[] { versionsDir }; }
    }

    /// <summary>
    /// Swallows every exception, so cleanup on a failure path can't hide the original outcome.
    /// </summary>
    private static void BestEffortDelete(string dir)
    {
        try
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true);
        }
        catch { }
    }

    /// <summary>
    /// Swallows every exception. If the move fails, the displaced folder stays under its trash
    /// name.
    /// </summary>
    private static void BestEffortMove(string from, string to)
    {
        try { Directory.Move(from, to); }
        catch { }
    }
}
