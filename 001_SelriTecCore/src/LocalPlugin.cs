/*
 * A plugin recorded as installed on this machine: localized name and description, installed build,
 * bookmark flag.
 */
namespace SelriTec.Core;

public class LocalPlugin
{
    public Guid Guid { get; set; }
    /// <summary>
    /// PluginEntryMerger shows this name only when no repo entry supplies one.
    /// </summary>
    public Dictionary<string, string> PluginName { get; set; }
    public Dictionary<string, string?> Description { get; set; }
    public LocalPluginVersion InstalledVersion { get; set; }
    /// <summary>
    /// PluginInstaller carries this flag over when it replaces the entry on reinstall.
    /// </summary>
    public bool IsBookmarked { get; set; }

    public LocalPlugin(Guid guid, Dictionary<string,string> pluginName, Dictionary<string, string?> description, LocalPluginVersion installedVersion, bool isBookmarked)
    {
        Guid = guid;
        PluginName = pluginName;
        Description = description;
        InstalledVersion = installedVersion;
        IsBookmarked = isBookmarked;
    }
}
