using Newtonsoft.Json;
using SelriTec.Core;

namespace SelriTec.Example;

// The caller's IJsonDownloader: GET the catalog and deserialize it; an empty body is a null catalog.
public sealed class HttpJsonDownloader(HttpClient client) : IJsonDownloader
{
    public async Task<T?> DownloadAndDeserializeAsync<T>(string url)
        => JsonConvert.DeserializeObject<T>(await client.GetStringAsync(url));
}
