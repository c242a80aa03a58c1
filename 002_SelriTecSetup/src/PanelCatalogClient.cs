/*
 * Performs a GET on the catalog URI, reads the body as a string and deserializes it into a
 * SelriTecStore. Every failure becomes a SetupException that names the URI: a transport error or
 * timeout, a non-success status, a null result, or malformed JSON.
 */
using SelriTec.Core;
using Newtonsoft.Json;

namespace SelriTec.Setup;

// Fetches the panel catalog over HTTPS. A bundled copy could only be
// as new as the installer, so setup always asks the network.
public static class PanelCatalogClient
{
    public static async Task<SelriTecStore> FetchAsync(HttpClient client, Uri catalogUri)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(catalogUri);

        HttpResponseMessage response;
        // No cancellation token is passed, so only the client's own timeout, which surfaces as
        // TaskCanceledException, bounds this call.
        try { response = await client.GetAsync(catalogUri); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        { throw new SetupException($"Panel catalog download failed: {catalogUri}.", ex); }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
                throw new SetupException($"Panel catalog unreachable: {catalogUri} ({response.StatusCode}).");

            string json;
            try { json = await response.Content.ReadAsStringAsync(); }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            { throw new SetupException($"Panel catalog download failed: {catalogUri}.", ex); }

            // A body such as the JSON literal null deserializes to null and is reported as empty;
            // that SetupException is not a JsonException, so it passes through the catch
            // unchanged.
            try { return JsonConvert.DeserializeObject<SelriTecStore>(json) ?? throw new SetupException($"Panel catalog is empty: {catalogUri}."); }
            catch (JsonException parseError) { throw new SetupException($"Panel catalog is malformed: {catalogUri}.", parseError); }
        }
    }
}
