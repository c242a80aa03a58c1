using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using SelriTec.Core;
using SelriTec.Example;
using SelriTec.Setup;

namespace SelriTec.Tests;

// Test helper: a plain HTTP server on a free loopback port that serves the bytes put in Files by
// their path ("/name.zip"); any other path is a 404.
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public Dictionary<string, byte[]> Files { get; } = new();

    public Uri BaseUri { get; }

    public LoopbackServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUri = new Uri($"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/");
        probe.Stop();
        _listener.Prefixes.Add(BaseUri.AbsoluteUri);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    // Serves the sample catalogs of stubs/catalog with their URIs pointed at this server, and each zip
    // they name (<Name>-<version>.zip holding an empty <Name>.dll), as stubs/catalog-host.sh does.
    public LoopbackServer ServeSamples()
    {
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*Store.json"))
        {
            var json = File.ReadAllText(file).Replace("https://localhost:8443/", BaseUri.AbsoluteUri);
            Files["/" + Path.GetFileName(file)] = Encoding.UTF8.GetBytes(json);
            foreach (Match zip in Regex.Matches(json, @"[^/""]*\.zip"))
                Files["/" + zip.Value] = Zip(zip.Value[..zip.Value.LastIndexOf('-')] + ".dll");
        }
        return this;
    }

    // A zip that holds one empty file per name.
    public static byte[] Zip(params string[] entryNames)
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
            foreach (var name in entryNames) zip.CreateEntry(name);
        return buffer.ToArray();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException) { return; }

            using var response = context.Response;
            if (Files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
                await response.OutputStream.WriteAsync(body);
            else
                response.StatusCode = 404;
        }
    }

    public void Dispose() => _listener.Close();
}

// Base of the tests that download: the sample catalog host, an HttpClient and a temp profile root.
public abstract class LoopbackTest : IDisposable
{
    protected LoopbackServer Server { get; } = new LoopbackServer().ServeSamples();

    protected HttpClient Client { get; } = new();

    protected string Root { get; } = Directory.CreateTempSubdirectory("selritec-").FullName;

    protected Uri Url(string path) => new(Server.BaseUri, path);

    // The sample plugins, as the example loads them: the default plugin repo pointed at the host.
    protected Task<IReadOnlyList<RepoPluginWithData>> LoadPluginsAsync(LocalStore store)
    {
        store.PluginsReposDatas[0].Path = Url(Distribution.PluginCatalogFileName);
        return new CatalogLoader(new HttpJsonDownloader(Client)).LoadPluginsAsync(store.PluginsReposDatas);
    }

    protected Task<SelriTecStore> CatalogAsync() => PanelCatalogClient.FetchAsync(Client, Url(Distribution.PanelCatalogFileName));

    protected static string[] Folders(string dir) => Directory.GetDirectories(dir).Select(Path.GetFileName).ToArray()!;

    public void Dispose()
    {
        Server.Dispose();
        Client.Dispose();
        Directory.Delete(Root, recursive: true);
    }
}
