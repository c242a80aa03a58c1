using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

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

    // A sample catalog from stubs/catalog, its URIs pointed at this server.
    public string Catalog(string fileName)
        => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, fileName)).Replace("https://localhost:8443/", BaseUri.AbsoluteUri);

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
