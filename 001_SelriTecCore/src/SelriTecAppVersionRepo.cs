using System;
using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// One App release in the panel catalog: its version, command and DLL names, and zip URIs for each
/// year. UpdateAppAsync reads only Version and PluginUrisByRevitVersions, and either being null
/// makes the entry unusable.
/// </summary>
public class SelriTecAppVersionRepo {
    public Version Version { get; set; }
    public string CommandNameWithNamespace { get; set; }
    public string DllNameWithoutExt { get; set; }
    public Dictionary<int, RepoPluginUris> PluginUrisByRevitVersions { get; set; }

    public SelriTecAppVersionRepo() { }

    public SelriTecAppVersionRepo(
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
