namespace SelriTec.Core;

/// <summary>
/// Holds the URI of one zip archive. The constructor only stores it.
/// </summary>
public class RepoPluginUris {
    public Uri ZipArchiveUri { get; set; }

    public RepoPluginUris(Uri zipArchiveUri) {
        ZipArchiveUri = zipArchiveUri;
    }
}
