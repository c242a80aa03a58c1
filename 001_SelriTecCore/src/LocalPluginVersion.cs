/*
 * One installed build, copied from a catalog version by PluginInstaller, which always records
 * IsBroken as false.
 */
using System;
using System.Collections.Generic;

namespace SelriTec.Core;

public class LocalPluginVersion
{
    /// <summary>
    /// Holds the catalog's version GUID; an equal value makes PluginInstaller return
    /// AlreadyInstalled.
    /// </summary>
    public Guid Guid { get; set; }
    public Dictionary<string, string?> Description { get; set; }
    public Version Version { get; set; }
    /// <summary>
    /// Names the plugin's folder under the year directory, so the installer requires a single
    /// folder name.
    /// </summary>
    public string DllNameWithoutExt { get; set; }
    public string CommandNameWithNamespace { get; set; }
    public bool IsBroken { get; set; }

    public LocalPluginVersion(Guid guid, Dictionary<string, string?> description, Version version, string dllNameWithoutExt, string commandNameWithNamespace, bool isBroken)
    {
        Guid = guid;
        Description = description;
        Version = version;
        DllNameWithoutExt = dllNameWithoutExt;
        CommandNameWithNamespace = commandNameWithNamespace;
        IsBroken = isBroken;
    }
}
