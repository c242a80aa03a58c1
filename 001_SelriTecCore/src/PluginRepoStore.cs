/*
 * One repo's identity, display name and the catalog plugins it offers.
 */
namespace SelriTec.Core;

public class PluginRepoStore
{
    public Guid Guid { get; set; }
    public string RepoName { get; set; }
    public List<RepoPlugin> RepoPlugins { get; set; }

    /// <summary>
    /// Leaves RepoName and RepoPlugins null until they are assigned.
    /// </summary>
    public PluginRepoStore() { }
    
    public PluginRepoStore(Guid guid, string repoName, List<RepoPlugin> repoPlugins)
    {
        Guid = guid;
        RepoName = repoName;
        RepoPlugins = repoPlugins;
    }
}
