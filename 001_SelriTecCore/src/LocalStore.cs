/*
 * Persisted user state: the installed plugins, the plugin repos, the panel repo, the language and
 * the last update-check time. GetDefault builds the first-run state from DefaultValues and the
 * fixed Distribution GUIDs and names.
 */
namespace SelriTec.Core;

public class LocalStore {

    public List<LocalPlugin> LocalPlugins { get; set; }
    public List<RepoData> PluginsReposDatas { get; set; }
    public RepoData SelriTecRepoData { get; set; }
    public string Language { get; set; }
    public DateTime LastSelriTecUpdateCheck { get; set; }

    /// <summary>
    /// Leaves every property at its default: null lists, a null repo and language, and
    /// DateTime.MinValue.
    /// </summary>
    public LocalStore() { }

    public LocalStore(
        List<LocalPlugin> localPlugins,
        List<RepoData> pluginsReposDatas,
        RepoData selriTecRepoData,
        string language,
        DateTime lastSelriTecUpdateCheck) {

        LocalPlugins = localPlugins;
        PluginsReposDatas = pluginsReposDatas;
        SelriTecRepoData = selriTecRepoData;
        Language = language;
        LastSelriTecUpdateCheck = lastSelriTecUpdateCheck;
    }

    /// <summary>
    /// Throws on a null defaultValues or on a blank language, before anything is built.
    /// </summary>
    public static LocalStore GetDefault(DefaultValues defaultValues, string language) {
        if (defaultValues is null) throw new ArgumentNullException(nameof(defaultValues));
        if (string.IsNullOrWhiteSpace(language)) throw new ArgumentException("Language must not be empty.", nameof(language));

        // Starts with a single plugin repo that uses the fixed default GUID, so the identity stays
        // the same each time the default store is rebuilt.
        var pluginRepos = new List<RepoData>
        {
            new RepoData(
                Distribution.DefaultPluginRepoGuid,
                Distribution.DefaultPluginRepoName,
                defaultValues.DEFAULT_PLUGIN_REPO_PATH)
        };

        // Uses DateTime.MinValue, the earliest date that can be stored, as the last check time.
        return new LocalStore(
            new List<LocalPlugin>(),
            pluginRepos,
            new RepoData(Distribution.DefaultPanelRepoGuid, Distribution.DefaultPanelRepoName, defaultValues.DEFAULT_SELRITEC_REPO_PATH),
            language,
            DateTime.MinValue);
    }
}
