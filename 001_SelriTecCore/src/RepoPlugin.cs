using System;
using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// Describes one catalog plugin: its GUID, which CatalogLoader uses as the merge key, name and
/// description dictionaries keyed by string, and its list of versions. The constructor's name
/// parameter fills PluginName.
/// </summary>
public class RepoPlugin {
    public Guid PluginGuid { get; set; }
    public Dictionary<string, string> PluginName { get; set; }
    public Dictionary<string, string> Description { get; set; }
    public List<RepoPluginVersion> Versions { get; set; }

    public RepoPlugin(
        Guid pluginGuid,
        Dictionary<string, string> name,
        Dictionary<string, string> description,
        List<RepoPluginVersion> versions) {

        PluginGuid = pluginGuid;
        PluginName = name;
        Description = description;
        Versions = versions;
    }
}
