/*
 * Checks PanelSelfUpdater against the sample panel catalog. The App update swaps an older version
 * folder for the newest. It leaves the folders alone when the App is up to date, when the year has
 * no build, or when the download fails. The Boot update downloads the new Boot and repoints the
 * .addin file. With no .addin to repoint, it reports DownloadFailed and only the old Boot folder
 * is left.
 */
using SelriTec.Core;
using SelriTec.Setup;

namespace SelriTec.Tests;

public sealed class PanelSelfUpdaterTests : LoopbackTest
{
    private readonly DefaultValues _names = new();

    private PanelSelfUpdater Updater => new(new HttpFileDownloader(Client));

    /// <summary>
    /// Creates one folder per given version inside the year's App versions folder, so that those
    /// versions count as installed.
    /// </summary>
    private string AppDir(int year, params string[] installed)
    {
        var dir = StorePaths.ComponentVersionsDir(Path.Combine(Root, "SelriTec"), year, _names.SELRITEC_APP_DIR_NAME);
        foreach (var version in installed) Directory.CreateDirectory(Path.Combine(dir, version));
        return dir;
    }

    private string AddinsDir => RevitDetector.AddinsYearDir(Root, 2025);

    private string AddinPath => StorePaths.AddinFilePath(AddinsDir, _names.SELRITEC_ADDIN_FILE_NAME_WITH_EXT);

    private string BootDir()
    {
        // Every Boot test starts from an installed 0.9.0 folder.
        var dir = StorePaths.BootVersionsDir(AddinsDir, _names.SELRITEC_DIR_NAME, _names.SELRITEC_BOOT_DIR_NAME);
        Directory.CreateDirectory(Path.Combine(dir, "0.9.0"));
        return dir;
    }

    /// <summary>
    /// Boot versions come from a fresh catalog fetch, always for Revit 2025.
    /// </summary>
    private async Task<PanelUpdateResult> UpdateBootAsync(string bootDir)
        => (await Updater.UpdateBootAsync((await CatalogAsync()).SelriTecBootRepo.Versions, 2025, bootDir, AddinPath, _names)).Result;

    [Fact]
    public async Task UpdateAppReplacesTheOlderAppWithTheNewest()
    {
        var dir = AppDir(2025, "1.0.0");

        var outcome = await Updater.UpdateAppAsync((await CatalogAsync()).SelriTecAppRepo.Versions, 2025, dir);

        Assert.Equal(PanelUpdateResult.Updated, outcome.Result);
        // Only the 1.1.0 folder remains, so the older 1.0.0 folder was removed.
        Assert.Equal(new[] { "1.1.0" }, Folders(dir));
        Assert.True(File.Exists(Path.Combine(dir, "1.1.0", "SelriTec.App.dll")));
    }

    [Fact]
    public async Task UpdateAppIsUpToDateHasNoBuildOrFailsWithoutTouchingTheActiveVersion()
    {
        var versions = (await CatalogAsync()).SelriTecAppRepo.Versions;
        // With the 1.1.0 zip gone, any attempt to download it gets a 404.
        Server.Files.Remove("/SelriTec.App-1.1.0.zip");

        // 2025 already has 1.1.0, so nothing is downloaded. 2024 has no App build in the sample
        // catalog.
        Assert.Equal(PanelUpdateResult.UpToDate, (await Updater.UpdateAppAsync(versions, 2025, AppDir(2025, "1.1.0"))).Result);
        Assert.Equal(PanelUpdateResult.NoBuildForThisYear, (await Updater.UpdateAppAsync(versions, 2024, AppDir(2024, "1.0.0"))).Result);
        var failed = AppDir(2026, "1.0.0");
        Assert.Equal(PanelUpdateResult.DownloadFailed, (await Updater.UpdateAppAsync(versions, 2026, failed)).Result);
        // 2026 needs the download, which fails, and its 1.0.0 folder is kept.
        Assert.Equal(new[] { "1.0.0" }, Folders(failed));
    }

    [Fact]
    public async Task UpdateBootRepointsTheAddin()
    {
        var dir = BootDir();
        // Writes a .addin naming Boot 0.9.0, which the update then repoints.
        AddinWriter.Write(AddinsDir, new Version(0, 9, 0), _names);

        Assert.Equal(PanelUpdateResult.Updated, await UpdateBootAsync(dir));

        Assert.Equal(new[] { "1.0.0" }, Folders(dir));
        Assert.Equal(new Version(1, 0, 0), new AddinVersionManager(_names).ReadVersion(AddinPath));
    }

    [Fact]
    public async Task UpdateBootRollsBackWhenTheAddinIsMissing()
    {
        var dir = BootDir();

        // With no .addin file, the result is DownloadFailed and the downloaded 1.0.0 folder does
        // not remain.
        Assert.Equal(PanelUpdateResult.DownloadFailed, await UpdateBootAsync(dir));

        Assert.Equal(new[] { "0.9.0" }, Folders(dir));
    }
}
