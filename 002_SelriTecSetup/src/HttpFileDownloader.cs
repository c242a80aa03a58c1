/*
 * Downloads a zip over HTTP into a uniquely named temp file, then extracts it into the target
 * directory, overwriting any files already there. Network, cancellation, I/O, archive and access
 * errors come back as false instead of being thrown, and the temp file is deleted on every path.
 */
using System.IO.Compression;
using System.Net.Http;
using SelriTec.Core;

namespace SelriTec.Setup;

// The one production IFileDownloader binding: HTTPS GET the artifact,
// extract the returned zip into the extract directory, clean up on any network or archive failure.
public sealed class HttpFileDownloader : IFileDownloader
{
    private readonly HttpClient _client;

    public HttpFileDownloader(HttpClient client)
    {
        ArgumentNullException.ThrowIfNull(client);

        _client = client;
    }

    /// <summary>
    /// A non-success status returns false before the extract directory is created, so
    /// cleanOnFailure only applies to the exceptions caught below.
    /// </summary>
    public async Task<bool> DownloadAndExtractZipAsync(Uri uri, string extractDirectoryPath, bool cleanOnFailure = false, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(uri);
        if (string.IsNullOrWhiteSpace(extractDirectoryPath))
            throw new ArgumentException("Extract directory is empty.", nameof(extractDirectoryPath));

        var tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        try
        {
            // ResponseHeadersRead lets the status be checked before any body is read, and the body
            // is then streamed to disk instead of being buffered in memory.
            using var response = await _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return false;

            // The write stream is closed in its own block so the zip is complete on disk before it
            // is reopened for reading.
            await using (var file = File.OpenWrite(tmp))
                await response.Content.CopyToAsync(file, cancellationToken);

            Directory.CreateDirectory(extractDirectoryPath);
            await using var zipStream = File.OpenRead(tmp);
            await ZipFile.ExtractToDirectoryAsync(zipStream, extractDirectoryPath, overwriteFiles: true, cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException
            or TaskCanceledException
            or IOException
            or InvalidDataException
            or UnauthorizedAccessException)
        {
            // Removes the whole extract directory, including files that were there before the
            // call; SetupRunner passes true only when the folder did not exist beforehand.
            if (cleanOnFailure) TryDelete(extractDirectoryPath);

            return false;
        }
        finally { TryDeleteFile(tmp); }
    }
    
    /// <summary>
    /// Both helpers swallow their own errors so that cleanup can never replace the method's result.
    /// </summary>
    private static void TryDelete(string dir) { try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); } catch { } }
    
    private static void TryDeleteFile(string path) { try { if (File.Exists(path)) File.Delete(path); } catch { } }
}
