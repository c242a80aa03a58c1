/*
 * Checks SetupRunner on a temporary profile root. Each year whose add-ins folder exists gets the
 * newest Boot and App, a .addin file pointing at Boot, and a local store. With no such folder, the
 * run ends before any catalog is needed. Per-year failures go into Errors as "Revit <year>: …"
 * while the other years still finish. A failed App download on a first run removes the staged
 * Boot, while on a re-run the existing installs stay. A missing or malformed catalog makes
 * PanelCatalogClient throw SetupException.
 */
using Newtonsoft.Json;
using SelriTec.Core;
using SelriTec.Setup;

namespace SelriTec.Tests;

public sealed class SetupTests : LoopbackTest
{
    /// <summary>
    /// Creating a year's add-ins folder is how these tests make that year show up; with none, the
    /// run reports NothingToDo.
    /// </summary>
    private string AddinsDir(int year) => Directory.CreateDirectory(RevitDetector.AddinsYearDir(Root, year)).FullName;

    private string BootDir(int year) => Path.Combine(RevitDetector.AddinsYearDir(Root, year), "SelriTec", "SelriTec.Boot", "1.0.0");

    private string AppDir(int year, string version) => Path.Combine(Root, "SelriTec", year.ToString(), "SelriTec.App", version);

    /// <summary>
    /// The runner takes the catalog as a delegate, here a fetch from the loopback host.
    /// </summary>
    private Task<SetupRunner.Result> RunAsync()
        => new SetupRunner(new HttpFileDownloader(Client), CatalogAsync).RunAsync(Root);

    [Fact]
    public async Task InstallsNewestBootAndAppForEveryDetectedYear()
    {
        AddinsDir(2025);
        AddinsDir(2026);
        // An older App 1.0.0 for 2025 that the run must replace, as checked at the end.
        Directory.CreateDirectory(AppDir(2025, "1.0.0"));

        var result = await RunAsync();

        Assert.Equal(SetupRunner.Outcome.Installed, result.Outcome);
        Assert.Equal(new[] { 2025, 2026 }, result.YearsDone);
        Assert.Empty(result.Errors);
        foreach (var year in new[] { 2025, 2026 })
        {
            Assert.True(File.Exists(Path.Combine(BootDir(year), "SelriTec.Boot.dll")));
            Assert.True(File.Exists(Path.Combine(AppDir(year, "1.1.0"), "SelriTec.App.dll")));
            // The .addin names Boot by a path relative to the add-ins folder, with forward
            // slashes.
            Assert.Contains("<Assembly>SelriTec/SelriTec.Boot/1.0.0/SelriTec.Boot.dll</Assembly>",
                File.ReadAllText(Path.Combine(AddinsDir(year), "SelriTec.addin")));
            // Each year gets its own local store file, with language En and only the default
            // plugin repo.
            var store = JsonConvert.DeserializeObject<LocalStore>(File.ReadAllText(
                Path.Combine(Root, "SelriTec", year.ToString(), "SelriTecStore", "SelriTecLocalStore.json")))!;
            Assert.Equal("En", store.Language);
            Assert.Equal(Distribution.DefaultPluginRepoGuid, Assert.Single(store.PluginsReposDatas).Guid);
        }
        Assert.False(Directory.Exists(AppDir(2025, "1.0.0")));
    }

    [Fact]
    public async Task NoRevitYearIsNothingToDo()
    {
        // The catalog delegate throws, so the test passes only if no year is found before the
        // catalog is requested.
        var result = await new SetupRunner(new HttpFileDownloader(Client), () => throw new InvalidOperationException("no catalog is needed")).RunAsync(Root);

        Assert.Equal(SetupRunner.Outcome.NothingToDo, result.Outcome);
        Assert.Empty(result.YearsDone);
    }

    [Fact]
    public async Task YearWithoutBuildIsReportedWhileTheOtherYearIsDone()
    {
        AddinsDir(2024);
        AddinsDir(2025);

        var result = await RunAsync();

        Assert.Equal(new[] { 2025 }, result.YearsDone);
        // 2024 has no Boot build, so it is reported and no .addin is written, while 2025
        // completes.
        Assert.Equal("Revit 2024: Boot 1.0.0 has no build for Revit 2024.", Assert.Single(result.Errors));
        Assert.False(File.Exists(Path.Combine(AddinsDir(2024), "SelriTec.addin")));
    }

    [Fact]
    public async Task FailedAppDownloadRemovesTheStagedBoot()
    {
        AddinsDir(2025);
        // Boot downloads, but the App zip now gives a 404.
        Server.Files.Remove("/SelriTec.App-1.1.0.zip");

        var result = await RunAsync();

        Assert.Empty(result.YearsDone);
        Assert.StartsWith("Revit 2025: App download failed", Assert.Single(result.Errors));
        // On a first run, the staged Boot folder is removed and no .addin is left behind.
        Assert.False(Directory.Exists(BootDir(2025)));
        Assert.False(File.Exists(Path.Combine(AddinsDir(2025), "SelriTec.addin")));
    }

    [Fact]
    public async Task FailedAppDownloadOnReRunKeepsTheInstalledBootAndApp()
    {
        AddinsDir(2025);
        // Boot 1.0.0 and App 1.1.0 folders already exist, as after an earlier run, and the App zip
        // is served as bytes that are not a zip.
        Directory.CreateDirectory(BootDir(2025));
        Directory.CreateDirectory(AppDir(2025, "1.1.0"));
        Server.Files["/SelriTec.App-1.1.0.zip"] = "not a zip"u8.ToArray();

        var result = await RunAsync();

        Assert.StartsWith("Revit 2025: App download failed", Assert.Single(result.Errors));
        // Despite the error, the Boot DLL is there and the existing App folder is kept.
        Assert.True(File.Exists(Path.Combine(BootDir(2025), "SelriTec.Boot.dll")));
        Assert.True(Directory.Exists(AppDir(2025, "1.1.0")));
    }

    [Theory]
    [InlineData("Missing.json", "unreachable")]
    [InlineData("Malformed.json", "malformed")]
    public async Task MissingOrMalformedCatalogThrowsSetupException(string path, string reason)
    {
        // Malformed.json is cut off mid-array, while Missing.json is never served and gets a 404.
        Server.Files["/Malformed.json"] = "{ \"SelriTecAppRepo\": ["u8.ToArray();

        var error = await Assert.ThrowsAsync<SetupException>(() => PanelCatalogClient.FetchAsync(Client, Url(path)));

        Assert.Contains(reason, error.Message);
    }
}
