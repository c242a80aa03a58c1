using System;
using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// Describes one published plugin version: the owner and version GUIDs, a System.Version, a
/// description dictionary, command and DLL names, and a map from an integer year key to download
/// URIs. The parameterless constructor leaves everything at its defaults.
/// </summary>
public class RepoPluginVersion {
    public Guid PluginGuid { get; set; }
    public Guid VersionGuid { get; set; }
    public Version Version { get; set; }
    public Dictionary<string, string> Description { get; set; }
    public string CommandNameWithNamespace { get; set; }
    public string DllNameWithoutExt { get; set; }
    public Dictionary<int, RepoPluginUris> PluginUrisByRevitVersions { get; set; }

    public RepoPluginVersion() { }

    public RepoPluginVersion(
        Guid pluginGuid,
        Guid versionGuid,
        Version version,
        Dictionary<string, string> description,
        string commandNameWithNamespace,
        string dllNameWithoutExt,
        Dictionary<int, RepoPluginUris>? pluginUrisByRevitVersions) {

        PluginGuid = pluginGuid;
        VersionGuid = versionGuid;
        Version = version;
        Description = description;
        CommandNameWithNamespace = commandNameWithNamespace;
        DllNameWithoutExt = dllNameWithoutExt;
        // The constructor accepts a null map, so this property can be null even though its type is
        // not marked nullable.
        PluginUrisByRevitVersions = pluginUrisByRevitVersions;
    }
}
