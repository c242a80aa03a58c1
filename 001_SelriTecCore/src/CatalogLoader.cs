namespace SelriTec.Core;

public sealed class CatalogLoader
{
    private readonly IJsonDownloader _downloader;

    public CatalogLoader(IJsonDownloader downloader)
    {
        _downloader = downloader ?? throw new ArgumentNullException(nameof(downloader));
    }

    /// <summary>
    /// Loads every configured repo's catalog, skipping repos without a path or whose
    /// catalog comes back empty, then merges on plugin guid: the first repo that lists
    /// a plugin fixes its position, a later repo listing the same guid replaces the entry.
    /// </summary>
    public async System.Threading.Tasks.Task<IReadOnlyList<RepoPluginWithData>> LoadPluginsAsync(IReadOnlyList<RepoData> repos)
    {
        if (repos is null) throw new ArgumentNullException(nameof(repos));
        var perRepo = new List<IReadOnlyList<RepoPluginWithData>>(repos.Count);
        foreach (var repo in repos)
        {
            var url = repo?.Path?.AbsoluteUri;
            if (url is null) continue;
            var store = await _downloader.DownloadAndDeserializeAsync<PluginRepoStore>(url).ConfigureAwait(false);
            if (store?.RepoPlugins is null) continue;
            var converted = new List<RepoPluginWithData>(store.RepoPlugins.Count);
            foreach (var plugin in store.RepoPlugins)
            {
                if (plugin is null) continue;
                converted.Add(new RepoPluginWithData(plugin, repo));
            }
            perRepo.Add(converted);
        }
        return CatalogMerger.Merge(perRepo, item => item.RepoPlugin.PluginGuid);
    }
}
