// Plays the panel add-in's part against SelriTec.Core, after SelriTec.Setup has run:
// dotnet run --project examples/SelriTec.Example -- <profile root> <revit year> <catalog host>
using SelriTec.Core;
using SelriTec.Example;
using SelriTec.Setup;

var (profileRoot, year, host) = (args[0], int.Parse(args[1]), args[2]);
var names = new DefaultValues();
var panelRoot = Path.Combine(profileRoot, names.SELRITEC_DIR_NAME);
// Boot and the .addin file go under this per-year add-ins folder, while the App and plugins go
// under panelRoot.
var addinsYearDir = RevitDetector.AddinsYearDir(profileRoot, year);
using var client = new HttpClient();

var store = LocalStore.GetDefault(names, "En");
store.PluginsReposDatas[0].Path = new Uri($"https://{host}/{Distribution.PluginCatalogFileName}");
var plugins = await new CatalogLoader(new HttpJsonDownloader(client)).LoadPluginsAsync(store.PluginsReposDatas);

// Pairs a catalog plugin with the installed plugin of the same Guid, or with null when the store
// has none. It reads store.LocalPlugins on each call, so the state printed after an install
// already reflects that install.
MergedPluginEntry Merge(RepoPluginWithData remote)
    => PluginEntryMerger.Merge(store.LocalPlugins.FirstOrDefault(p => p.Guid == remote.RepoPlugin.PluginGuid), remote);

foreach (var plugin in plugins)
{
    var entry = Merge(plugin);
    Console.WriteLine($"{entry.Name["En"]}: {entry.State}, newest {entry.RemoteLatest?.Version}");
}

// Picks the first plugin whose merged entry has a newest remote version. When there is none, the
// install step is skipped.
var first = plugins.FirstOrDefault(p => Merge(p).RemoteLatest is not null);
if (first is not null)
{
    var latest = Merge(first).RemoteLatest!;
    var outcome = await new PluginInstaller(new HttpFileDownloader(client))
        .InstallAsync(store, first.RepoPlugin, latest, year, panelRoot);
    Console.WriteLine($"Install {first.RepoPlugin.PluginName["En"]} {latest.Version}: {outcome.Result}, now {Merge(first).State}");
}

// The panel catalog is fetched on its own. The App is updated into its per-year versions folder,
// and Boot into the add-ins folder, where the update also repoints the .addin file at the new
// Boot.
var catalog = await PanelCatalogClient.FetchAsync(client, new Uri($"https://{host}/{Distribution.PanelCatalogFileName}"));
var updater = new PanelSelfUpdater(new HttpFileDownloader(client));
var app = await updater.UpdateAppAsync(catalog.SelriTecAppRepo.Versions, year,
    StorePaths.ComponentVersionsDir(panelRoot, year, names.SELRITEC_APP_DIR_NAME));
Console.WriteLine($"App: {app.Result}");
var addinPath = StorePaths.AddinFilePath(addinsYearDir, names.SELRITEC_ADDIN_FILE_NAME_WITH_EXT);
var boot = await updater.UpdateBootAsync(catalog.SelriTecBootRepo.Versions, year,
    StorePaths.BootVersionsDir(addinsYearDir, names.SELRITEC_DIR_NAME, names.SELRITEC_BOOT_DIR_NAME), addinPath, names);
Console.WriteLine($"Boot: {boot.Result}");
// Reads back which Boot version the .addin file names after the update.
Console.WriteLine($".addin Boot version: {new AddinVersionManager(names).ReadVersion(addinPath)}");
