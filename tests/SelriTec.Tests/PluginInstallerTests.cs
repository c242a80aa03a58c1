/*
 * Checks PluginInstaller against the sample plugin catalog and a LocalStore kept per test. An
 * install unpacks the version under panel root/year/SampleTools/version and records it in the
 * store. A plugin/version mismatch, a year without a build, an already installed version and an
 * invalid DLL name are refused. A failed download leaves the store and the folders as they were,
 * and switching versions keeps the bookmark and removes the old folder.
 */
using SelriTec.Core;
using SelriTec.Setup;

namespace SelriTec.Tests;

public sealed class PluginInstallerTests : LoopbackTest
{
    /// <summary>
    /// InstallAsync records installs in this store, and later steps in the same test read them
    /// back.
    /// </summary>
    private readonly LocalStore _store = LocalStore.GetDefault(new DefaultValues(), "En");

    private string PanelRoot => Path.Combine(Root, "SelriTec");

    private string VersionsDir => Path.Combine(PanelRoot, "2025", "SampleTools");

    private Task<IReadOnlyList<RepoPluginWithData>> LoadAsync() => LoadPluginsAsync(_store);

    private async Task<PluginInstallResult> InstallAsync(RepoPlugin plugin, RepoPluginVersion version, int year = 2025)
        => (await new PluginInstaller(new HttpFileDownloader(Client)).InstallAsync(_store, plugin, version, year, PanelRoot)).Result;

    [Fact]
    public async Task InstallPutsTheNewestVersionOnDiskAndRecordsIt()
    {
        var tools = (await LoadAsync())[0];
        // With no local plugin, Merge yields the catalog's newest version, which is 1.1.0 in the
        // samples.
        var latest = PluginEntryMerger.Merge(null, tools).RemoteLatest!;

        Assert.Equal(PluginInstallResult.Success, await InstallAsync(tools.RepoPlugin, latest));

        Assert.True(File.Exists(Path.Combine(VersionsDir, "1.1.0", "SampleTools.dll")));
        // Exactly one local plugin is recorded, carrying the catalog version's VersionGuid.
        Assert.Equal(latest.VersionGuid, Assert.Single(_store.LocalPlugins).InstalledVersion.Guid);
        Assert.Equal(InstallState.InstalledLatest, PluginEntryMerger.Merge(_store.LocalPlugins[0], tools).State);
    }

    [Fact]
    public async Task RefusesWhatItCannotInstall()
    {
        var plugins = await LoadAsync();
        var (tools, views) = (plugins[0].RepoPlugin, plugins[1].RepoPlugin);

        // A version of Sample Tools offered for the Sample Views plugin is refused as a mismatch.
        Assert.Equal(PluginInstallResult.PluginVersionMismatch, await InstallAsync(views, tools.Versions[0]));
        Assert.Equal(PluginInstallResult.NoBuildForThisYear, await InstallAsync(tools, tools.Versions[0], year: 2024));
        Assert.Equal(PluginInstallResult.Success, await InstallAsync(tools, tools.Versions[0]));
        // Installing 1.0.0 a second time reports AlreadyInstalled.
        Assert.Equal(PluginInstallResult.AlreadyInstalled, await InstallAsync(tools, tools.Versions[0]));
        // The catalog object is changed in place, so that the 1.1.0 version's DLL name of ".."
        // makes it invalid.
        tools.Versions[1].DllNameWithoutExt = "..";
        Assert.Equal(PluginInstallResult.InvalidVersion, await InstallAsync(tools, tools.Versions[1]));
        // After the refusals, only 1.0.0 is on disk and in the store.
        Assert.Equal(new[] { "1.0.0" }, Folders(VersionsDir));
        Assert.Equal(new Version(1, 0, 0), Assert.Single(_store.LocalPlugins).InstalledVersion.Version);
    }

    [Fact]
    public async Task FailedDownloadLeavesTheStoreAndTheActiveVersion()
    {
        var tools = (await LoadAsync())[0].RepoPlugin;
        await InstallAsync(tools, tools.Versions[0]);
        // With 1.0.0 installed and the 1.1.0 zip removed, switching to 1.1.0 has to fail.
        Server.Files.Remove("/SampleTools-1.1.0.zip");

        Assert.Equal(PluginInstallResult.DownloadFailed, await InstallAsync(tools, tools.Versions[1]));

        Assert.Equal(new[] { "1.0.0" }, Folders(VersionsDir));
        Assert.Equal(tools.Versions[0].VersionGuid, Assert.Single(_store.LocalPlugins).InstalledVersion.Guid);
    }

    [Fact]
    public async Task SwitchKeepsTheBookmarkAndSweepsTheOldVersion()
    {
        var tools = (await LoadAsync())[0].RepoPlugin;
        await InstallAsync(tools, tools.Versions[0]);
        // The bookmark is set straight on the store entry.
        _store.LocalPlugins[0].IsBookmarked = true;

        Assert.Equal(PluginInstallResult.Success, await InstallAsync(tools, tools.Versions[1]));

        // After the switch, only the 1.1.0 folder is left, and the single entry still has its
        // bookmark.
        Assert.Equal(new[] { "1.1.0" }, Folders(VersionsDir));
        Assert.True(Assert.Single(_store.LocalPlugins).IsBookmarked);
        Assert.Equal(new Version(1, 1, 0), _store.LocalPlugins[0].InstalledVersion.Version);
    }
}
