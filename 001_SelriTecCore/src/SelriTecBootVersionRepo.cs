using System;
using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// One Boot release in the panel catalog: its version, command and DLL names, and zip URIs for each
/// year. UpdateBootAsync reads only Version and PluginUrisByRevitVersions, and either being null
/// makes the entry unusable.
/// </summary>
public class SelriTecBootVersionRepo {
    public Version Version { get; set; }
    public string CommandNameWithNamespace { get; set; }
    public string DllNameWithoutExt { get; set; }
    public Dictionary<int, RepoPluginUris> PluginUrisByRevitVersions { get; set; }

    public SelriTecBootVersionRepo() { }

    public SelriTecBootVersionRepo(
        Version version,
        string commandNameWithNamespace,
        string dllNameWithoutExt,
        Dictionary<int, RepoPluginUris>? pluginUrisByRevitVersions) {

        Version = version;
        CommandNameWithNamespace = commandNameWithNamespace;
        DllNameWithoutExt = dllNameWithoutExt;
        PluginUrisByRevitVersions = pluginUrisByRevitVersions;
    }
}
