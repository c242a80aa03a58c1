/*
 * Downloads a zip archive from a URI and extracts it into a directory, returning success.
 */
namespace SelriTec.Core;

public interface IFileDownloader
{
    Task<bool> DownloadAndExtractZipAsync(
        Uri uri,
        string extractDirectoryPath,
        bool cleanOnFailure = false,
        CancellationToken cancellationToken = default);
}
