/*
 * Fetches JSON from a URL and deserializes it into T, possibly null.
 */
namespace SelriTec.Core;

public interface IJsonDownloader
{
    Task<T?> DownloadAndDeserializeAsync<T>(string url);
}
