using SelriTec.Core;

// The SetupRunner: one headless run over every Revit year a user has. For each
// detected year it downloads and extracts the newest Boot and App, sweeps stale
// version folders, writes the add-in manifest and the local store. A per-year
// sub-failure is recorded and never sinks the sibling years.
namespace SelriTec.Setup;

public sealed class SetupRunner
{
    // Installed ran the download pipeline over every detected year,
    // NothingToDo found no supported Revit at all, so nothing was
    // downloaded; the two stay distinct all the way to the process exit code.
    public enum Outcome { Installed, NothingToDo }

    public sealed class Result
    {
        public Outcome Outcome { get; }

        // Every year that landed a complete install, ascending.
        public IReadOnlyList<int> YearsDone { get; }

        // Every year that hit a network, archive or filesystem sub-failure;
        // sweep failures are swallowed, so they never appear here.
        public IReadOnlyList<string> Errors { get; }

        public Result(Outcome outcome, IReadOnlyList<int> yearsDone, IReadOnlyList<string> errors)
        {
            Outcome = outcome;
            YearsDone = yearsDone;
            Errors = errors;
        }
    }

    private readonly IFileDownloader _downloader;
    private readonly Func<Task<SelriTecStore>> _fetchCatalog;
    private readonly DefaultValues _names = new();

    // Both seams injected; Program.cs supplies the real HttpClient-backed ones.
    public SetupRunner(IFileDownloader downloader, Func<Task<SelriTecStore>> fetchCatalog)
    {
        _downloader = downloader ?? throw new ArgumentNullException(nameof(downloader));
        _fetchCatalog = fetchCatalog ?? throw new ArgumentNullException(nameof(fetchCatalog));
    }

    // One run, many Revit years: an install that fails mid-year leaves the
    // earlier years intact, and per-year failures are reported in the Result
    // rather than thrown.
    public async Task<Result> RunAsync(string appDataRoot, Action<string> log = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(appDataRoot))
            throw new ArgumentException("Profile root is empty.", nameof(appDataRoot));

        var years = RevitDetector.Detect(appDataRoot);
        if (years.Count == 0)
            return new Result(Outcome.NothingToDo, [], []);

        var (appRepo, bootRepo) = PickPanel(await _fetchCatalog());
        var done = new List<int>();
        var errors = new List<string>();

        foreach (var year in years)
        {
            try
            {
                await InstallYearAsync(year, appDataRoot, appRepo, bootRepo, log, cancellationToken);
                done.Add(year);
                log?.Invoke($"Revit {year}: done.");
            }
            catch (Exception ex) when (ex is SetupException or IOException or UnauthorizedAccessException)
            {
                errors.Add($"Revit {year}: {ex.Message}");
            }
        }

        return new Result(Outcome.Installed, done, errors);
    }

    // Picks the newest App and the newest Boot version of the catalog
    // (Core.VersionSelection.Latest), independently per repo.
    private static (SelriTecAppVersionRepo appRepo, SelriTecBootVersionRepo bootRepo) PickPanel(SelriTecStore catalog)
    {
        if (catalog is null) throw new SetupException("Panel catalog is empty.");
        if (catalog.SelriTecAppRepo?.Versions is not { Count: > 0 })
            throw new SetupException("Panel catalog has no App versions.");
        if (catalog.SelriTecBootRepo?.Versions is not { Count: > 0 })
            throw new SetupException("Panel catalog has no Boot versions.");

        var appNewest = VersionSelection.Latest(catalog.SelriTecAppRepo.Versions.Select(v => v.Version).OfType<Version>());
        var bootNewest = VersionSelection.Latest(catalog.SelriTecBootRepo.Versions.Select(v => v.Version).OfType<Version>());
        if (appNewest is null) throw new SetupException("Panel catalog has no usable App versions.");
        if (bootNewest is null) throw new SetupException("Panel catalog has no usable Boot versions.");
        var appRepo = catalog.SelriTecAppRepo.Versions.First(v => v.Version == appNewest);
        var bootRepo = catalog.SelriTecBootRepo.Versions.First(v => v.Version == bootNewest);

        return (appRepo, bootRepo);
    }

    private async Task InstallYearAsync(int year, string appDataRoot, SelriTecAppVersionRepo appRepo, SelriTecBootVersionRepo bootRepo, Action<string> log, CancellationToken cancellationToken)
    {
        var addinsYearDir = RevitDetector.AddinsYearDir(appDataRoot, year);
        var panelRoot = Path.Combine(appDataRoot, _names.SELRITEC_DIR_NAME);

        var bootUri = YearUri(bootRepo.PluginUrisByRevitVersions, year, "Boot", bootRepo.Version);
        var appUri = YearUri(appRepo.PluginUrisByRevitVersions, year, "App", appRepo.Version);

        // Boot is staged first; the year's manifest is written only after both
        // downloads have landed.
        var bootVersionsDir = StorePaths.BootVersionsDir(addinsYearDir,
            _names.SELRITEC_DIR_NAME, _names.SELRITEC_BOOT_DIR_NAME);
        var bootTargetDir = Path.Combine(bootVersionsDir, VersionSelection.ToFolderName(bootRepo.Version));

        // A version folder that is already installed is never cleaned: the
        // existing manifest may still load from it.
        var bootInstalled = Directory.Exists(bootTargetDir);
        if (!await _downloader.DownloadAndExtractZipAsync(bootUri, bootTargetDir, cleanOnFailure: !bootInstalled, cancellationToken))
            throw new SetupException($"Boot download failed: {bootUri}.");

        // If App fails, a freshly staged Boot folder is removed again.
        var appTargetDir = StorePaths.ComponentVersionDir(panelRoot, year,
            _names.SELRITEC_APP_DIR_NAME, appRepo.Version);
        if (!await _downloader.DownloadAndExtractZipAsync(appUri, appTargetDir, cleanOnFailure: !Directory.Exists(appTargetDir), cancellationToken))
        {
            if (!bootInstalled) BestEffortDelete(bootTargetDir);

            throw new SetupException($"App download failed: {appUri}.");
        }

        // A manifest or store write that fails (PathTooLongException, IOException,
        // UnauthorizedAccessException) is a sub-failure the per-year loop records,
        // before any old version folder is swept.
        AddinWriter.Write(addinsYearDir, bootRepo.Version, _names);
        LocalStoreInitializer.Write(panelRoot, year, _names);

        // Sweep failures are tolerated: a leftover stale folder is harmless.
        Sweep(bootVersionsDir, bootRepo.Version, log);
        Sweep(StorePaths.ComponentVersionsDir(panelRoot, year, _names.SELRITEC_APP_DIR_NAME), appRepo.Version, log);

        log?.Invoke($"Revit {year}: Boot {bootRepo.Version}, App {appRepo.Version}.");
    }

    // Best-effort cleanup for a stage that failed after its siblings already
    // landed: a failure here is not worth masking the original error over.
    private static void BestEffortDelete(string dir)
    {
        try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
        catch { }
    }

    private static void Sweep(string versionsDir, Version keep, Action<string> log)
    {
        IReadOnlyList<string> leftovers;
        try { leftovers = FolderSweeper.Sweep(versionsDir, keep); }
        catch { return; }

        foreach (var leftover in leftovers)
            log?.Invoke($"Stale folder left behind: {leftover}.");
    }

    // A component publishes one build per supported Revit year (the repo's
    // PluginUrisByRevitVersions keyed by year); a version that does not build
    // for a year is a sub-failure of that year, not a silent skip.
    private static Uri YearUri(Dictionary<int, RepoPluginUris> urisByYear, int year, string component, Version version)
    {
        if (urisByYear == null || !urisByYear.TryGetValue(year, out var uris) || uris?.ZipArchiveUri is null)
            throw new SetupException($"{component} {version} has no build for Revit {year}.");

        return uris.ZipArchiveUri;
    }
}
