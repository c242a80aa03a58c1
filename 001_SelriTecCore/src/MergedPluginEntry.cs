namespace SelriTec.Core;

/// <summary>
/// One plugin's combined view for the Plugins UI: what (if anything) is installed on this machine, what the repos say,
/// and where the two line up. Display data (names, descriptions) prefers the remote catalog — it is kept current by the
/// repo pull — and falls back to the locally cached copy so installed plugins still render when their repo is
/// unreachable or has dropped the entry.
/// </summary>
public sealed class MergedPluginEntry
{
    public Guid PluginGuid { get; }
    public Dictionary<string, string> Name { get; }
    public Dictionary<string, string?> Description { get; }

    /// <summary>The version recorded as installed at the chosen panel root; null when nothing is installed there.</summary>
    public LocalPluginVersion? Installed { get; }

    /// <summary>The plugin's catalog entry; null when no repo carries it (only possible for <see cref="InstallState.InstalledGoneFromCatalog"/>).</summary>
    public RepoPlugin? Remote { get; }

    /// <summary>The repo the entry came from; null whenever <see cref="Remote"/> is null.</summary>
    public RepoData? RemoteRepo { get; }

    /// <summary>The newest build the catalog has for it; null when no repo carries it or its version list is empty.</summary>
    public RepoPluginVersion? RemoteLatest { get; }

    public InstallState State { get; }
    public bool IsBookmarked { get; }

    public MergedPluginEntry(
        Guid pluginGuid,
        Dictionary<string, string> name,
        Dictionary<string, string?> description,
        LocalPluginVersion? installed,
        RepoPlugin? remote,
        RepoData? remoteRepo,
        RepoPluginVersion? remoteLatest,
        InstallState state,
        bool isBookmarked)
    {
        PluginGuid = pluginGuid;
        Name = name;
        Description = description;
        Installed = installed;
        Remote = remote;
        RemoteRepo = remoteRepo;
        RemoteLatest = remoteLatest;
        State = state;
        IsBookmarked = isBookmarked;
    }
}

public static class PluginEntryMerger
{
    /// <summary>
    /// Combines the locally recorded plugin with its repo match and decides its state. Pure: the caller extracts the
    /// two sides from <see cref="LocalStore"/> / <see cref="PluginRepoStore"/> and supplies <paramref name="onWarning"/>
    /// to hear about soft data problems. Degradations are returned as-is, never thrown — except when both sides are
    /// null, which is a caller bug (there is nothing to show).
    /// </summary>
    public static MergedPluginEntry Merge(
        LocalPlugin? local,
        RepoPluginWithData? remote,
        Action<string>? onWarning = null)
    {
        if (local is null && remote is null)
        {
            throw new ArgumentException("At least one side must be present.");
        }

        Guid pluginGuid = local?.Guid ?? remote!.RepoPlugin.PluginGuid;
        RepoPluginVersion? remoteLatest = LatestTolerant(remote?.RepoPlugin, pluginGuid, onWarning);

        Dictionary<string, string> name = remote?.RepoPlugin.PluginName ?? local?.PluginName ?? new Dictionary<string, string> { ["En"] = "NoName" };
        Dictionary<string, string?> description = remote?.RepoPlugin.Description ?? local?.Description ?? new Dictionary<string, string?> { ["En"] = " " };
        InstallState state = InstallStateDecider.Decide(local?.InstalledVersion?.Version, remoteLatest?.Version);

        return new MergedPluginEntry(
            pluginGuid,
            name,
            description,
            local?.InstalledVersion,
            remote?.RepoPlugin,
            remote?.RepoData,
            remoteLatest,
            state,
            local?.IsBookmarked ?? false);
    }

    /// <summary>
    /// The newest entry of a plugin's catalog version list. Null entries are skipped and, among duplicate versions,
    /// the first wins; a list with more than one candidate is reported through <paramref name="onWarning"/>.
    /// Returns null when the list is absent or empty; never throws.
    /// </summary>
    public static RepoPluginVersion? LatestTolerant(RepoPlugin? remote, Guid pluginGuid, Action<string>? onWarning = null)
    {
        if (remote?.Versions is not { Count: > 0 })
        {
            return null;
        }

        List<RepoPluginVersion> candidates = remote.Versions.Where(v => v is not null).ToList();
        if (candidates.Count > 1 && onWarning is not null)
        {
            onWarning($"Plugin {pluginGuid} lists {candidates.Count} catalog versions; using the newest.");
        }

        Version? newest = VersionSelection.Latest(candidates.Select(v => v.Version));
        return newest is null ? null : candidates.FirstOrDefault(v => v.Version == newest);
    }
}
