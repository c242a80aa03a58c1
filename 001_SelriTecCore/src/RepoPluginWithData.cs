namespace SelriTec.Core;

/// <summary>
/// Pairs a catalog plugin with the repo entry it was loaded from. Neither can be changed after
/// construction.
/// </summary>
public class RepoPluginWithData {

    public RepoPlugin RepoPlugin { get; }
    public RepoData RepoData { get; }

    public RepoPluginWithData(RepoPlugin repoPlugin, RepoData repoData) {
        RepoPlugin = repoPlugin;
        RepoData = repoData;
    }
}
