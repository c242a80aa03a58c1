using Newtonsoft.Json;
using SelriTec.Core;
using SelriTec.Setup;

namespace SelriTec.Tests;

public sealed class SetupTests : IDisposable
{
    private readonly LoopbackServer _server = new();
    private readonly HttpClient _client = new();
    private readonly string _profile = Directory.CreateTempSubdirectory("selritec-setup-").FullName;

    public SetupTests()
    {
        _server.Files["/SelriTecStore.json"] = System.Text.Encoding.UTF8.GetBytes(_server.Catalog("SelriTecStore.json"));
        _server.Files["/SelriTec.Boot-1.0.0.zip"] = LoopbackServer.Zip("SelriTec.Boot.dll");
        _server.Files["/SelriTec.App-1.1.0.zip"] = LoopbackServer.Zip("SelriTec.App.dll");
    }

    private Uri CatalogUri => new(_server.BaseUri, "SelriTecStore.json");

    private string AddinsDir(int year) => Directory.CreateDirectory(RevitDetector.AddinsYearDir(_profile, year)).FullName;

    private string BootDir(int year) => Path.Combine(RevitDetector.AddinsYearDir(_profile, year), "SelriTec", "SelriTec.Boot", "1.0.0");

    private string AppDir(int year, string version) => Path.Combine(_profile, "SelriTec", year.ToString(), "SelriTec.App", version);

    private SetupRunner Runner(Func<Task<SelriTecStore>> fetchCatalog) => new(new HttpFileDownloader(_client), fetchCatalog);

    [Fact]
    public async Task InstallsNewestBootAndAppForEveryDetectedYear()
    {
        AddinsDir(2025);
        AddinsDir(2026);
        Directory.CreateDirectory(AppDir(2025, "1.0.0"));

        var result = await Runner(() => PanelCatalogClient.FetchAsync(_client, CatalogUri)).RunAsync(_profile);

        Assert.Equal(SetupRunner.Outcome.Installed, result.Outcome);
        Assert.Equal(new[] { 2025, 2026 }, result.YearsDone);
        Assert.Empty(result.Errors);
        foreach (var year in new[] { 2025, 2026 })
        {
            Assert.True(File.Exists(Path.Combine(BootDir(year), "SelriTec.Boot.dll")));
            Assert.True(File.Exists(Path.Combine(AppDir(year, "1.1.0"), "SelriTec.App.dll")));
            Assert.Contains("<Assembly>SelriTec/SelriTec.Boot/1.0.0/SelriTec.Boot.dll</Assembly>",
                File.ReadAllText(Path.Combine(AddinsDir(year), "SelriTec.addin")));
            var store = JsonConvert.DeserializeObject<LocalStore>(File.ReadAllText(
                Path.Combine(_profile, "SelriTec", year.ToString(), "SelriTecStore", "SelriTecLocalStore.json")))!;
            Assert.Equal("En", store.Language);
            Assert.Equal(Distribution.DefaultPluginRepoGuid, Assert.Single(store.PluginsReposDatas).Guid);
        }
        Assert.False(Directory.Exists(AppDir(2025, "1.0.0")));
    }

    [Fact]
    public async Task NoRevitYearIsNothingToDo()
    {
        var result = await Runner(() => throw new InvalidOperationException("no catalog is needed")).RunAsync(_profile);

        Assert.Equal(SetupRunner.Outcome.NothingToDo, result.Outcome);
        Assert.Empty(result.YearsDone);
    }

    [Fact]
    public async Task YearWithoutBuildIsReportedWhileTheOtherYearIsDone()
    {
        AddinsDir(2024);
        AddinsDir(2025);

        var result = await Runner(() => PanelCatalogClient.FetchAsync(_client, CatalogUri)).RunAsync(_profile);

        Assert.Equal(new[] { 2025 }, result.YearsDone);
        Assert.Equal("Revit 2024: Boot 1.0.0 has no build for Revit 2024.", Assert.Single(result.Errors));
        Assert.False(File.Exists(Path.Combine(AddinsDir(2024), "SelriTec.addin")));
    }

    [Fact]
    public async Task FailedAppDownloadRemovesTheStagedBoot()
    {
        AddinsDir(2025);
        _server.Files.Remove("/SelriTec.App-1.1.0.zip");

        var result = await Runner(() => PanelCatalogClient.FetchAsync(_client, CatalogUri)).RunAsync(_profile);

        Assert.Empty(result.YearsDone);
        Assert.StartsWith("Revit 2025: App download failed", Assert.Single(result.Errors));
        Assert.False(Directory.Exists(BootDir(2025)));
        Assert.False(File.Exists(Path.Combine(AddinsDir(2025), "SelriTec.addin")));
    }

    [Theory]
    [InlineData("/Missing.json", "unreachable")]
    [InlineData("/Malformed.json", "malformed")]
    public async Task MissingOrMalformedCatalogThrowsSetupException(string path, string reason)
    {
        _server.Files["/Malformed.json"] = "{ \"SelriTecAppRepo\": ["u8.ToArray();

        var error = await Assert.ThrowsAsync<SetupException>(() => PanelCatalogClient.FetchAsync(_client, new Uri(_server.BaseUri, path)));

        Assert.Contains(reason, error.Message);
    }

    public void Dispose()
    {
        _server.Dispose();
        _client.Dispose();
        Directory.Delete(_profile, recursive: true);
    }
}
