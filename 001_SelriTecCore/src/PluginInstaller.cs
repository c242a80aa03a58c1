using System.IO;

namespace SelriTec.Core;

/// <summary>How a plugin install attempt ended.</summary>
public enum PluginInstallResult
{
    /// <summary>The version is on disk and recorded in the local store as this plugin's installation.</summary>
    Success,

    /// <summary>The local store already records this exact build for this plugin at this year — no reinstall needed.</summary>
    AlreadyInstalled,

    /// <summary>The catalog entry has no artifact for the panel's Revit year.</summary>
    NoBuildForThisYear,

    /// <summary>The supplied version does not belong to the supplied plugin.</summary>
    PluginVersionMismatch,

    /// <summary>The catalog entry is unusable as a manifest: missing version, no Revit builds, or a missing or malformed DLL name.</summary>
    InvalidVersion,

    /// <summary>The download or unzip failed; the store is left untouched.</summary>
    DownloadFailed,
}

/// <summary>
/// What one install/reinstall/switch attempt produced: the verdict, plus which old versions could not be swept.
/// Sweep failures never change the verdict — they are reported here only so a caller can surface them.
/// </summary>
public sealed class PluginInstallOutcome
{
    public PluginInstallResult Result { get; }

    /// <summary>Version folders the post-install sweep could not delete (locked by a running Revit, for example).</summary>
    public IReadOnlyList<string> SweepFailures { get; }

    public PluginInstallOutcome(PluginInstallResult result, IReadOnlyList<string> sweepFailures)
    {
        Result = result;
        SweepFailures = sweepFailures;
    }
}

/// <summary>
/// Makes a plugin's version on disk exactly what the repo says: download → stage → swap in → record in the local store
/// → sweep old versions. The store entry is written last and only after the version folder is in place, so the store
/// never claims a version that does not exist. Sweeping happens after the record, so the active version is never a
/// candidate.
/// </summary>
public sealed class PluginInstaller
{
    private readonly IFileDownloader _downloader;

    public PluginInstaller(IFileDownloader downloader)
    {
        if (downloader is null)
        {
            throw new ArgumentNullException(nameof(downloader));
        }
        _downloader = downloader;
    }

    public async Task<PluginInstallOutcome> InstallAsync(
        LocalStore store,
        RepoPlugin plugin,
        RepoPluginVersion version,
        int revitYear,
        string panelRoot,
        CancellationToken cancellationToken = default)
    {
        if (store is null) { throw new ArgumentNullException(nameof(store)); }
        if (plugin is null) { throw new ArgumentNullException(nameof(plugin)); }
        if (version is null) { throw new ArgumentNullException(nameof(version)); }
        if (plugin.PluginGuid != version.PluginGuid)
        {
            return new PluginInstallOutcome(PluginInstallResult.PluginVersionMismatch, Array.Empty<string>());
        }

        // A catalog build is unusable without its own version, its per-year build table and the DLL name, which must
        // be a single folder name since it names the plugin's folder under the year directory. Validating
        // up front keeps a malformed feed from surfacing as an ArgumentException escaping past the documented outcome
        // set — the same never-throws contract the merger and switch path give the UI.
        if (version.Version is null
            || version.PluginUrisByRevitVersions is null
            || string.IsNullOrWhiteSpace(version.DllNameWithoutExt)
            || !IsSingleFolderName(version.DllNameWithoutExt))
        {
            return new PluginInstallOutcome(PluginInstallResult.InvalidVersion, Array.Empty<string>());
        }

        if (!version.PluginUrisByRevitVersions.TryGetValue(revitYear, out RepoPluginUris? uris) || uris?.ZipArchiveUri is null)
        {
            return new PluginInstallOutcome(PluginInstallResult.NoBuildForThisYear, Array.Empty<string>());
        }

        string versionsDir = StorePaths.ComponentVersionsDir(panelRoot, revitYear, version.DllNameWithoutExt);
        string finalDir = StorePaths.ComponentVersionDir(panelRoot, revitYear, version.DllNameWithoutExt, version.Version);
        string stagingDir = Path.Combine(versionsDir, FolderSweeper.StagingPrefix + Guid.NewGuid().ToString("N"));
        string trashDir = Path.Combine(versionsDir, FolderSweeper.TrashPrefix + Guid.NewGuid().ToString("N"));

        var installedVersion = store.LocalPlugins.FirstOrDefault(p => p.Guid == plugin.PluginGuid)?.InstalledVersion;
        if (installedVersion?.Guid == version.VersionGuid)
        {
            return new PluginInstallOutcome(PluginInstallResult.AlreadyInstalled, Array.Empty<string>());
        }

        // cleanOnFailure stays off: a failed download must leave the active version in place, and staging-only
        // cleanup is better done with BestEffortDelete so a locked staging folder cannot turn a DownloadFailed
        // verdict into a thrown exception.
        if (!await _downloader.DownloadAndExtractZipAsync(uris.ZipArchiveUri, stagingDir, false, cancellationToken).ConfigureAwait(false))
        {
            BestEffortDelete(stagingDir);
            return new PluginInstallOutcome(PluginInstallResult.DownloadFailed, Array.Empty<string>());
        }

        // Swap the staged tree in: the existing tree (the version being reinstalled) is moved aside first, so a
        // reinstall is atomic at the directory level and a crash in between leaves either the old tree under
        // .trash-* or the new one at the final path — never a half-written version folder.
        bool hadExistingFinalDir = Directory.Exists(finalDir);
        try
        {
            if (hadExistingFinalDir)
            {
                Directory.Move(finalDir, trashDir);
            }

            Directory.CreateDirectory(versionsDir);
            Directory.Move(stagingDir, finalDir);
        }
        catch
        {
            BestEffortDelete(stagingDir);
            if (hadExistingFinalDir && !Directory.Exists(finalDir) && Directory.Exists(trashDir))
            {
                BestEffortMove(trashDir, finalDir);
            }
            return new PluginInstallOutcome(PluginInstallResult.DownloadFailed, Array.Empty<string>());
        }

        // Record the install in the local store.
        int existingIndex = store.LocalPlugins.FindIndex(p => p.Guid == plugin.PluginGuid);
        bool wasBookmarked = existingIndex >= 0 && store.LocalPlugins[existingIndex].IsBookmarked;
        var localPlugin = new LocalPlugin(
            plugin.PluginGuid,
            plugin.PluginName,
            plugin.Description,
            new LocalPluginVersion(
                version.VersionGuid,
                version.Description,
                version.Version,
                version.DllNameWithoutExt,
                version.CommandNameWithNamespace,
                false),
            wasBookmarked);
        if (existingIndex < 0)
        {
            store.LocalPlugins.Add(localPlugin);
        }
        else
        {
            store.LocalPlugins[existingIndex] = localPlugin;
        }

        IReadOnlyList<string> sweepFailures = SweepSafely(versionsDir, version.Version);

        return new PluginInstallOutcome(PluginInstallResult.Success, sweepFailures);
    }

    // The sweep runs after the point of no return — the version is on disk and the store already records it as
    // installed. A directory listing that fails at this point (missing or inaccessible versions root) must not
    // turn the verdict into an exception or a DownloadFailed: report the versions root as the leftover, and let
    // the next install/update collect it once the folder is healthy again.
    private static IReadOnlyList<string> SweepSafely(string versionsDir, Version keep)
    {
        try
        {
            return FolderSweeper.Sweep(versionsDir, keep);
        }
        catch
        {
            return new[] { versionsDir };
        }
    }

    // A name that stays one level below its parent: no separators, no characters the file system rejects, and not
    // made only of dots and spaces (".", "..", and their padded forms).
    private static bool IsSingleFolderName(string name)
    {
        return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name.IndexOfAny(new[] { '/', '\\', Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) < 0
            && name.Trim('.', ' ').Length > 0;
    }

    private static void BestEffortDelete(string dir)
    {
        try
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, recursive: true);
            }
        }
        catch
        {
            // Cleanup never masks the real verdict.
        }
    }

    private static void BestEffortMove(string from, string to)
    {
        try
        {
            Directory.Move(from, to);
        }
        catch
        {
            // Rollback never masks the real verdict.
        }
    }
}
