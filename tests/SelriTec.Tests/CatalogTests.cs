/*
 * Checks CatalogLoader against the loopback host that serves the sample catalogs. The default repo
 * yields the two sample plugins in order. Repos with no path or an empty catalog add nothing, and
 * a later repo's plugin takes index 0. The second class checks PluginEntryMerger on objects built
 * in memory: the install state, the newest remote version, and which side supplies the name and
 * the bookmark.
 */
using SelriTec.Core;
using SelriTec.Example;

namespace SelriTec.Tests;

public sealed class CatalogTests : LoopbackTest
{
    /// <summary>
    /// A new loader is built on each access, over the client shared by the test.
    /// </summary>
    private CatalogLoader Loader => new(new HttpJsonDownloader(Client));

    /// <summary>
    /// A null path gives a RepoData named "no path" whose Uri is null. Any other path is resolved
    /// against the server's base URI.
    /// </summary>
    private RepoData Repo(string? path) => new(Guid.NewGuid(), path ?? "no path", path is null ? null! : Url(path));

    /// <summary>
    /// Keeps the order in which the loader returned the plugins, so the equality assertions also
    /// check order.
    /// </summary>
    private static string[] Names(IEnumerable<RepoPluginWithData> plugins) => plugins.Select(p => p.RepoPlugin.PluginName["En"]).ToArray();

    [Fact]
    public async Task LoadsThePluginsOfTheDefaultRepoPointedAtTheHost()
    {
        var store = LocalStore.GetDefault(new DefaultValues(), "En");

        // The base helper points the store's first repo at the loopback host before loading.
        var plugins = await LoadPluginsAsync(store);

        Assert.Equal(new[] { "Sample Tools", "Sample Views" }, Names(plugins));
        Assert.Equal(2, plugins[0].RepoPlugin.Versions.Count);
        // Both plugins carry the store's own RepoData instance, as Assert.Same shows.
        Assert.Same(store.PluginsReposDatas[0], plugins[1].RepoData);
    }

    [Fact]
    public async Task SkipsReposWithoutPathOrCatalogAndLaterRepoReplacesAtFirstPosition()
    {
        // "{}" is a catalog with no RepoPlugins, so it contributes no plugins.
        Server.Files["/Empty.json"] = "{}"u8.ToArray();
        Server.Files["/Override.json"] =
            """{ "RepoPlugins": [ { "PluginGuid": "6f0c1a52-3d7e-4b8a-9c21-5e4d8f7a1b01", "PluginName": { "En": "Tools override" } } ] }"""u8.ToArray();
        // Order matters here: the sample catalog, a repo without a path, an empty catalog, then
        // the override.
        var repos = new[] { Repo(Distribution.PluginCatalogFileName), Repo(null), Repo("Empty.json"), Repo("Override.json") };

        var plugins = await Loader.LoadPluginsAsync(repos);

        // The override's plugin sits at index 0 where Sample Tools was, Sample Views keeps its
        // place, and index 0 now carries the fourth repo.
        Assert.Equal(new[] { "Tools override", "Sample Views" }, Names(plugins));
        Assert.Same(repos[3], plugins[0].RepoData);
    }
}

public sealed class PluginEntryMergerTests
{
    /// <summary>
    /// One Guid is shared by the remote and local builders, so Merge treats them as the same
    /// plugin.
    /// </summary>
    private static readonly Guid Id = Guid.NewGuid();

    /// <summary>
    /// Versions are listed in the order given, and the newest is chosen by value. Remote("1.1",
    /// "1.0") and Remote("1.0", "1.1") both give 1.1 as RemoteLatest.
    /// </summary>
    private static RepoPluginWithData Remote(params string[] versions) => new(
        new RepoPlugin(Id, new() { ["En"] = "Remote" }, new(),
            versions.Select(v => new RepoPluginVersion(Id, Guid.NewGuid(), new Version(v), new(), "Cmd", "Tool", new())).ToList()),
        new RepoData(Guid.NewGuid(), "repo", new Uri("https://repo.example/")));

    private static LocalPlugin Local(string version, bool bookmarked = false) => new(Id, new() { ["En"] = "Local" }, new(),
        new LocalPluginVersion(Guid.NewGuid(), new(), new Version(version), "Tool", "Cmd", false), bookmarked);

    [Fact]
    public void MergeCombinesAnInstalledPluginWithItsCatalogEntry()
    {
        var remote = Remote("1.1", "1.0");

        // Local 1.0 against a remote newest of 1.1 gives UpdateAvailable. The name comes from the
        // remote side and the bookmark from the local side.
        var entry = PluginEntryMerger.Merge(Local("1.0", bookmarked: true), remote);

        Assert.Equal(InstallState.UpdateAvailable, entry.State);
        Assert.Equal(new Version(1, 1), entry.RemoteLatest!.Version);
        Assert.Equal(new Version(1, 0), entry.Installed!.Version);
        Assert.Equal("Remote", entry.Name["En"]);
        Assert.Same(remote.RepoData, entry.RemoteRepo);
        Assert.True(entry.IsBookmarked);
    }

    [Fact]
    public void MergeDecidesTheOtherStatesAndRefusesNeitherSide()
    {
        // With no local plugin the state is NotInstalled. With the local version equal to the
        // newest it is InstalledLatest. With no remote, the local name is used. With both sides
        // null, Merge throws.
        Assert.Equal(InstallState.NotInstalled, PluginEntryMerger.Merge(null, Remote("1.0")).State);
        Assert.Equal(InstallState.InstalledLatest, PluginEntryMerger.Merge(Local("1.1"), Remote("1.0", "1.1")).State);
        var gone = PluginEntryMerger.Merge(Local("1.0"), null);
        Assert.Equal(InstallState.InstalledGoneFromCatalog, gone.State);
        Assert.Equal("Local", gone.Name["En"]);
        Assert.Throws<ArgumentException>(() => PluginEntryMerger.Merge(null, null));
    }
}
